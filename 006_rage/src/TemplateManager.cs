using System.Collections;
using System.Xml;

namespace rage
{
	/// <summary>
	/// Template - represents an ordered collection of CObjectDef pointers with a human name tag.
	/// </summary>
	public class CTemplate
	{
	    //member: m_Name
		private string m_Name;
        public string GetName()
        {
          return m_Name;
        }

        /// <summary>
        /// Index must be below GetNumObjects; the XML and type lists are kept parallel, so the same
        /// index selects the matching definition.
        /// </summary>
        public XmlNode GetObjectXml(int index)
        {
          return m_ObjectsXml[index] as XmlNode;
        }
        public CObjectDef GetObjectType(int index)
        {
          return m_ObjectsType[index] as CObjectDef;
        }
        //member: m_ObjectsXml
		private ArrayList m_ObjectsXml;

        //member: m_ObjectsType
		private ArrayList m_ObjectsType;

        /// <summary>
        /// Counted from the XML list, which must stay the same length as the type list.
        /// </summary>
        public int GetNumObjects()
        {
          return m_ObjectsXml.Count;
        }
	}

	/// <summary>
	/// TemplateManager - manages all the templates (on a single profile/platform).
	/// </summary>
	public class CTemplateManager
	{
        public CTemplateManager()
        {
            m_TemplateMap = new Hashtable();
        }

		/// <summary>
		/// Replaces the map outright rather than clearing it, so a map reference held elsewhere
		/// keeps the old templates.
		/// </summary>
		public void ClearTemplates()
		{
			m_TemplateMap = new Hashtable();
		}

        /// <summary>
        /// Key (string) matches the template_name passed attribute (string)
        /// </summary>
        private Hashtable m_TemplateMap;

	}
}
