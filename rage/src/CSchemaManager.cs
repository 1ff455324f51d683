/*
 * Loads one XML definitions file into three name-keyed tables (type definitions, enums and
 * external composites), each paired with a list of names in file order, and then writes generated
 * code from them. LoadObjectDefinitions must run before the output methods or lookups, since they
 * read only what it stored. The output methods walk the ordered lists, so generated code follows
 * the order of the file. Errors go to the shared CErrorManager, so one must be constructed before
 * loading, because GetErrorManager returns the last instance constructed.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;


namespace rage
{
    public class CSchemaManager
	{
		public CSchemaManager(string classFactoryName, 
            string classFactoryReturnType,
            bool usesBucketAllocator)
		{
			m_NextClassId = 0;
			m_ObjectDefinitions = new Hashtable();
            m_Enums = new Hashtable();
            m_ExtComposites = new Hashtable();
            m_ObjectDefLookup = new ArrayList();
            m_EnumLookup = new ArrayList();
            m_ExtCompositeLookup = new ArrayList();
            m_IncludePaths = new ArrayList();
            m_ClassFactoryFunctionName = classFactoryName;
            m_ClassFactoryReturnType = classFactoryReturnType;

            // Factory code is enabled only when both the function name and the return type are
            // given; a null for either turns it off.
            if (m_ClassFactoryReturnType == null ||
                m_ClassFactoryFunctionName == null)
            {
                m_GenerateFactoryCode = false;
            }
            else
            {
                m_GenerateFactoryCode = true;
            }
            m_PackingCurrentlyEnabled = true;
            m_DefaultPacked = true;
            // Stays all bits set unless the root element of a loaded file has a version attribute.
            m_SchemaVersion = 0xFFFFFFFF;
            m_UsesBucketAllocator = usesBucketAllocator;

		}

        //member: m_ClassFactoryReturnType
        private string m_ClassFactoryReturnType;

        //member: m_ClassFactoryFunctionName
        private string m_ClassFactoryFunctionName;

        //member: m_ObjectDefinitions
		private Hashtable m_ObjectDefinitions;
        public CObjectDef GetObjectDefinition(string name)
        {
            CObjectDef result;
            // Unknown names are reported as errors here and give null, whereas FindEnum and
            // FindExtComposite return null without reporting anything.
            if ((m_ObjectDefinitions != null) && 
				(m_ObjectDefinitions.ContainsKey(name)))
			{
				result = m_ObjectDefinitions[name] as CObjectDef;
			}
			else
			{
				CErrorManager.GetErrorManager().HandleError("Couldn't find object definition: " + name);
				result = null;
			}
			
			return result;
        }

        //member: m_Enums
		private Hashtable m_Enums;

        //member: m_ExtComposites
		private Hashtable m_ExtComposites;

        //member: m_ObjectDefLookup
		private ArrayList m_ObjectDefLookup;

        //member: m_EnumLookup
		private ArrayList m_EnumLookup;

        //member: m_ExtCompositeLookup
		private ArrayList m_ExtCompositeLookup;

        public bool OutputEnumDefs(TextWriter output)
		{
			// Walking the ordered name list rather than the Hashtable keeps the enums in file
			// order, because Hashtable enumeration order is not defined.
			for (int pass=0; pass<m_EnumLookup.Count; ++pass)
			{
				(m_Enums[m_EnumLookup[pass]] as CEnum).OutputStructure(output);
			}
			
			return true;
		}

        public bool OutputExtCompositeFields(TextWriter output)
		{
            CCompositeFieldDef composite;

            for (int e=0; e<m_ExtCompositeLookup.Count; ++e)
			{
				composite = m_ExtComposites[m_ExtCompositeLookup[e]] as CCompositeFieldDef;
				
				// Composites that report a native type get no generated structure.
				if(!composite.GetIsNativeType())
				{
					composite.OutputStructure(output, 0);
				}
			}
			return true;
		}

        //member: m_IncludePaths
		private ArrayList m_IncludePaths;

        public bool OutputHelperFunctions(TextWriter output)
		{
			CCompositeFieldDef composite;

			// Helpers are written for type definitions first, then non-native composites, then
			// enums, each group in file order.
			for (int pass=0; pass<m_ObjectDefLookup.Count; ++pass)
			{
				(m_ObjectDefinitions[m_ObjectDefLookup[pass]] as CObjectDef).OutputHelperFunctions(output);
			}

            for (int e=0; e<m_ExtCompositeLookup.Count; ++e)
			{
				composite = m_ExtComposites[m_ExtCompositeLookup[e]] as CCompositeFieldDef;
			
				if(!composite.GetIsNativeType())
				{
					composite.OutputHelperFunctions(output);
				}
			}
			
			// The bound uses the table's count, which equals the lookup list's count because each
			// stored enum is added to both together.
			for (int index = 0; index < m_Enums.Count; ++index)
			{
                (m_Enums[m_EnumLookup[index]] as CEnum).OutputHelperFunctions(output);
			}
			
			return true;
		}

        public ArrayList GetIncludePaths()
        {
          return m_IncludePaths;
        }

		//member: m_SchemaVersion
		private uint m_SchemaVersion;
        // -- find an enum by name - used for flags resolving option
        public CEnum FindEnum(string name)
        {
            // The Hashtable indexer gives null for a missing key, so an unknown name yields null
            // with no error.
            CEnum theEnum = m_Enums[name] as CEnum;
            return theEnum;
        }

        public uint GetSchemaVersion()
        {
          return m_SchemaVersion;
        }

		//member: m_NextClassId
		private byte m_NextClassId;

        // member: m_UsesBucketAllocator
        private bool m_UsesBucketAllocator;

        // member: m_GenerateFactoryCode
        private bool m_GenerateFactoryCode;

        // member: m_DefaultPacked
        private bool m_DefaultPacked;

        // member: m_PackingCurrentlyEnabled
        private bool m_PackingCurrentlyEnabled;

        public bool GetDefaultPacked()
        {
          return m_DefaultPacked;
        }
        public bool GetPackingCurrentlyEnabled()
        {
          return m_PackingCurrentlyEnabled;
        }

        public CCompositeFieldDef FindExtComposite(string name)
        {
            return m_ExtComposites[name] as CCompositeFieldDef;
        }

        /// <summary>
        /// Reads the type definitions file: its version and default packing, then its includes,
        /// enums, external composites and type definitions in order. Each error is reported in its
        /// context; any error gives false.
        /// </summary>
        public bool LoadObjectDefinitions(string path, string classPrefix, string classIncludePath)
        {
            CErrorManager errMgr = CErrorManager.GetErrorManager();
            XmlDocument doc = new XmlDocument();
            try
            {
                // A load failure is reported as an exception and returns false before any context
                // is pushed.
                doc.Load(path);
            }
            catch (Exception e)
            {
                errMgr.HandleException(e);
                return false;
            }

            // This file context is popped only at the end, so every error in the loop is reported
            // within it.
            errMgr.PushContext(ContextType.CONTEXT_TYPE_FILE, path);
            XmlElement root = doc.DocumentElement;
            if (root.Attributes["version"] != null)
                m_SchemaVersion = UInt32.Parse(root.Attributes["version"].Value);
            // Any value other than "yes" turns default packing off, and the result is passed to
            // every TypeDefinition parse below because the root is read first.
            if (root.Attributes["packed"] != null)
                m_DefaultPacked = (root.Attributes["packed"].Value == "yes");

            bool result = true;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                // Include elements only record their path and take no part in the name checks.
                if (node.Name == "Include")
                {
                    m_IncludePaths.Add(node.Attributes["path"].Value);
                    continue;
                }

                // A missing name becomes the empty string, which is then used both for the repeat
                // check and as the storage key.
                string name = (node.Attributes["name"] != null) ? node.Attributes["name"].Value : "";
                errMgr.PushContext(ContextType.CONTEXT_TYPE_OBJECT_DEF, name);
                object definition = null;
                // The check spans all three tables, so an enum and a type definition cannot share
                // a name.
                if (m_ObjectDefinitions.ContainsKey(name) || m_Enums.ContainsKey(name) || m_ExtComposites.ContainsKey(name))
                    errMgr.HandleError("Repeated name " + name);
                else if (node.Name == "Enum")
                    definition = CEnum.ParseEnum(node);
                else if (node.Name == "Composite" && name.Length == 0)
                    errMgr.HandleError("Missing name from composite definition");
                else if (node.Name == "Composite")
                    definition = CCompositeFieldDef.ParseCompositeFieldDef(node, this);
                else if (node.Name == "TypeDefinition")
                    definition = CObjectDef.ParseObjectDef(node, this, m_DefaultPacked);
                else
                    errMgr.HandleError("Unknown element " + node.Name);
                // The definition context is popped before storing, so storing happens within the
                // file context alone.
                errMgr.PopContext();

                // A null definition (a reported error or a failed parse) reaches the final branch
                // and sets the result to false, but the loop goes on so every error in the file
                // gets reported.
                if (definition is CEnum)
                {
                    m_Enums.Add(name, definition);
                    m_EnumLookup.Add(name);
                }
                else if (definition is CCompositeFieldDef)
                {
                    m_ExtComposites.Add(name, definition);
                    m_ExtCompositeLookup.Add(name);
                }
                else if (definition is CObjectDef)
                {
                    CObjectDef objectDef = definition as CObjectDef;
                    // Only stored type definitions take IDs, counting from 0 in file order; with
                    // an enum between two type definitions, those two still get IDs 0 and 1.
                    objectDef.setClassID(m_NextClassId++);
                    objectDef.setClassPrefix(classPrefix);
                    objectDef.setClassIncludePath(classIncludePath);
                    m_ObjectDefinitions.Add(name, objectDef);
                    m_ObjectDefLookup.Add(name);
                }
                else
                {
                    result = false;
                }
            }

            errMgr.PopContext();
            return result;
        }

        /// <summary>
        /// Only the tables and lists are cleared; the schema version, the packing flags and the
        /// class ID counter keep their values, so a later load continues numbering from where the
        /// last one stopped.
        /// </summary>
        public void Dispose()
        {
            m_ObjectDefinitions.Clear();
            m_Enums.Clear();
            m_ExtComposites.Clear();
            m_ObjectDefLookup.Clear();
            m_EnumLookup.Clear();
            m_ExtCompositeLookup.Clear();
            m_IncludePaths.Clear();
        }
    }
}
