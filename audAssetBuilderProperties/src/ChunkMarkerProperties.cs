/*
 * Reads one chunk marker from its XML element: the name comes from the element's text and the time
 * from its timeMs attribute, returned as unparsed text.
 */
using System;
using System.Xml.Linq;

namespace audAssetBuilderProperties
{
    /// <summary>
    /// Wraps one &lt;Marker timeMs="..."&gt;name&lt;/Marker&gt; element of a chunk.
    /// </summary>
    public class ChunkMarkerProperties
    {
        private XElement m_Node;

        public ChunkMarkerProperties(XElement element)
        {
            m_Node = element;
        }

        public string Name
        {
            get { return m_Node.Value; }
        }

        public string TimeMs
        {
            // A marker element with no timeMs attribute throws a NullReferenceException here,
            // because Attribute gives null.
            get { return m_Node.Attribute("timeMs").Value; }
        }
    }
}
