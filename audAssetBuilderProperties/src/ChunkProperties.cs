/*
 * Wraps one chunk XML element, caching its name and size attributes and building a
 * ChunkMarkerProperties entry for each child Marker element when constructed. The setters and
 * AddMarker write their changes straight into that same element, so the XML and the cached values
 * stay in step.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace audAssetBuilderProperties
{
    public class ChunkProperties
    {
        private XElement m_Node;
        private string m_Name;
        private int m_Size;

        public ChunkProperties(XElement element)
        {
            m_Node = element;
            // If the name or size attribute is missing, Attribute returns null and the constructor
            // throws; a size that is not an integer makes Int32.Parse throw.
            m_Name = m_Node.Attribute("name").Value;
            m_Size = Int32.Parse(m_Node.Attribute("size").Value);
            ChunkMarkers = new List<ChunkMarkerProperties>();
            foreach (XElement e in element.Elements("Marker"))
            {
                ChunkMarkers.Add (new ChunkMarkerProperties(e));
            }
        }

        public string Name
        {
            get { return m_Name; }
            set
            {
                // The element given to the constructor is edited in place, so the new value
                // appears in whatever XML tree holds it.
                m_Node.SetAttributeValue("name", value);
                m_Name = value;
            }
        }

        public int Size
        {
            get { return m_Size; }
            set
            {
                m_Node.SetAttributeValue("size", value.ToString());
                m_Size = value;
            }
        }

        public IList<ChunkMarkerProperties> ChunkMarkers { get; private set; }

        /// <summary>
        /// Builds, for example, &lt;Marker timeMs="250"&gt;intro&lt;/Marker&gt;, then adds it both
        /// to ChunkMarkers and as a child of the chunk node; timeOffset is stored as given, and the
        /// result is always true.
        /// </summary>
        public bool AddMarker (String name, String timeOffset)
        {
            XElement newElement = new XElement("Marker", new XAttribute("timeMs", timeOffset));
            newElement.Value = name;
            ChunkMarkers.Add (new ChunkMarkerProperties(newElement));
            m_Node.Add(newElement);
            return (true);
        }
    }
}
