using System.Collections;
using System.Xml;

namespace rage
{
	/// <summary>
	/// Template - represents an ordered collection of CObjectDef pointers with a human name tag.
	/// </summary>
	public class CTemplate
	{
        public CTemplate(string name)
        {
            m_Name = name;
            m_ObjectsXml = new ArrayList();
            m_ObjectsType = new ArrayList();
        }

        /// <summary>
        /// Adds an object to both lists at once, keeping them parallel.
        /// </summary>
        public void AddObject(XmlNode objectXml, CObjectDef objectType)
        {
            m_ObjectsXml.Add(objectXml);
            m_ObjectsType.Add(objectType);
        }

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

        /// <summary>
        /// Reads &lt;Templates&gt;&lt;Template name="T"&gt;objects&lt;/Template&gt;...&lt;/Templates&gt; into the map, each
        /// object with its definition from the compiler's schema. An unknown type or a repeated
        /// template name is reported and gives false.
        /// </summary>
        public bool LoadTemplates(XmlDocument xmlDoc, CObjectCompiler compiler)
        {
            CErrorManager errMgr = CErrorManager.GetErrorManager();
            bool result = true;
            foreach (XmlNode templateNode in xmlDoc.DocumentElement.SelectNodes("Template"))
            {
                string name = templateNode.Attributes["name"].Value;
                errMgr.PushContext(ContextType.CONTEXT_TYPE_OBJECT, name);
                if (m_TemplateMap.ContainsKey(name))
                {
                    errMgr.HandleError("Repeated template name " + name);
                    result = false;
                }
                else
                {
                    CTemplate template = new CTemplate(name);
                    foreach (XmlNode objectNode in templateNode.ChildNodes)
                    {
                        if (objectNode.NodeType != XmlNodeType.Element)
                            continue;

                        CObjectDef objectDef = compiler.GetSchemaManager().GetObjectDefinition(objectNode.Name);
                        if (objectDef == null)
                            result = false;
                        else
                            template.AddObject(objectNode, objectDef);
                    }
                    m_TemplateMap.Add(name, template);
                }
                errMgr.PopContext();
            }
            return result;
        }

	}
}
