/*
 * Describes a composite schema field: a named group of child field definitions that is compiled
 * from XML into a binary object and can also be declared as a C struct. ParseCompositeFieldDef
 * builds it from a schema node, putting tristate children in a flag list and the rest in a field
 * list; CloneAs makes another named instance over the same lists. During compilation Serialise
 * writes the field in place unless ShouldBeAtEndOfStruct defers it, and then FinishCompilation
 * writes it later. Both paths lead into Compile, which recurses into nested composites and passes
 * other children to their own Serialise. GetAlignment and OutputStructure walk the same child list
 * to size and declare the layout.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace rage
{
    /// <summary>
    /// Children are kept in two lists because tristate children share one packed flag word per
    /// entry, while every other child writes its own value in order.
    /// </summary>
    public class CCompositeFieldDef : CFieldDef
    {
        /// <summary>
        /// Non-tristate child definitions in schema order, which is also the order of writing and
        /// of struct members.
        /// </summary>
        private ArrayList m_fields;
        /// <summary>
        /// Tristate child definitions; the i-th one owns bits 2i and 2i+1 of the flag word.
        /// </summary>
        private ArrayList m_flags;
        /// <summary>
        /// Any value other than 1 makes the field repeating, with a count written before the
        /// entries.
        /// </summary>
        private int m_MaxOccurs;
        /// <summary>
        /// Flag word width in bits, used divided by 8 as a byte size, so 8 gives 1 byte and 16
        /// gives 2.
        /// </summary>
        private int m_FlagWidth;

        private String m_NumType ;
        private bool m_FixedSize;

        private bool m_NativeType;
        /// <summary>
        /// When true, ShouldBeAtEndOfStruct answers false, so even a repeating variable-size field
        /// is written in place.
        /// </summary>
        private bool m_OverrideShouldBeAtEndOfStruct;

        public CCompositeFieldDef()
            : base()
        {
            m_MaxOccurs = 1;
            m_FixedSize = false;
            m_NativeType = false;
            m_OverrideShouldBeAtEndOfStruct = false;
        }

        public override bool Serialise(XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler cs)         
        {
            // Compile searches the children of the node it is given for elements with this field's
            // name, so the parent of this field's own node is passed.
            if (!ShouldBeAtEndOfStruct())
                return Compile(node != null ? node.ParentNode : null, output, objectDef, cs);
            else
                return true;
        }

        public override bool FinishCompilation(XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler cs)
        {
            // node reaches Compile unchanged here, so it must be the element whose children hold
            // the occurrences.
            if (ShouldBeAtEndOfStruct())
                return Compile(node, output, objectDef, cs);
            else
                return true;
        }

        public override uint GetAlignment()
        {
            // The unit values 9 and 10 give an alignment of 16 without looking at the children.
            if ((m_units == 9) ||
                (m_units == 10))
            {
                return 16;
            }
            else
            {
                uint maxAlignment = m_Alignment;

                // The flag word counts even when there are no tristate children; a flagWidth of 0
                // or less falls back to 1 byte.
                uint flagBytes = (m_FlagWidth > 0) ? (uint)(m_FlagWidth / 8) : 1u;

                maxAlignment = (flagBytes > maxAlignment) ? flagBytes : maxAlignment;

	            // Ignored children do not raise the alignment. Example: flagWidth 8, m_Alignment 1
	            // and children aligned 2 and 4 give 4.
	            for(int i = 0; i < m_fields.Count; i++)
	            {
                    CFieldDef field = m_fields[i] as CFieldDef;
		            if (!field.ShouldBeIgnored())
		            {
			            uint thisAlignment = field.GetAlignment();
			            if (thisAlignment > maxAlignment)
			            {
				            maxAlignment = thisAlignment;
			            }
		            }
	            }
	            return maxAlignment;
            }

        }

        public override bool OutputExternalStructure(TextWriter output)
        {
	        if (ShouldBeIgnored())
		        return true;

	        for(int i=0; i<m_fields.Count; i++)
	        {
                CFieldDef field = (m_fields[i]) as CFieldDef;
		        field.OutputExternalStructure(output);
	        }
	        return true;
        }

        public override bool OutputHelperFunctions(TextWriter output)
        {
	        return true;
        }

       
        public override bool ShouldBeAtEndOfStruct()
        {
            if (m_OverrideShouldBeAtEndOfStruct == true)
                return false;

            // Example: maxOccurs 4 without fixedSize is deferred, while maxOccurs 4 with
            // fixedSize, or maxOccurs 1, is written in place.
            return ( ((m_MaxOccurs != 1) && !m_FixedSize) ? true : false );
        }
        

       
        public override bool IsDefaultValue(XmlNode a_node)
        {
	        return false;
        }

        public ArrayList GetFields()
        {
            return m_fields;
        }
        public int GetMaxOccurs()
        {
	        return m_MaxOccurs;
        }
        public String GetNumType()
        {
	        return m_NumType;
        }

        public bool GetIsNativeType()
        {
	        return m_NativeType;
        }

        public void OverrideShouldBeAtEndOfStruct(bool should)
        {
            m_OverrideShouldBeAtEndOfStruct = should;
        }

        /// <summary>
        /// Reads a CompositeField or an external Composite: its own attributes, then its child
        /// fields, the tristate ones kept apart for the flag word. A child that fails gives null.
        /// </summary>
        public static CCompositeFieldDef ParseCompositeFieldDef(XmlNode node, CSchemaManager schemaManager)
        {
            CCompositeFieldDef result = new CCompositeFieldDef();
            result.m_type = FT_COMPOSITE;
            // The name attribute is read without a null check, so it is required.
            result.m_strName = node.Attributes["name"].Value;
            result.m_fields = new ArrayList();
            result.m_flags = new ArrayList();
            // Only the exact text yes turns nativeType or fixedSize on; any other value, or no
            // attribute, leaves it off.
            result.m_NativeType = (node.Attributes["nativeType"] != null) && (node.Attributes["nativeType"].Value == "yes");
            result.m_FixedSize = (node.Attributes["fixedSize"] != null) && (node.Attributes["fixedSize"].Value == "yes");
            // Int32.Parse throws on text that is not an integer, so a malformed maxOccurs or
            // flagWidth ends parsing with an exception rather than a null result.
            result.m_MaxOccurs = (node.Attributes["maxOccurs"] != null) ? Int32.Parse(node.Attributes["maxOccurs"].Value) : 1;
            result.m_NumType = (node.Attributes["numType"] != null) ? node.Attributes["numType"].Value : "u8";
            result.m_FlagWidth = (node.Attributes["flagWidth"] != null) ? Int32.Parse(node.Attributes["flagWidth"].Value) : 8;

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                    continue;

                CFieldDef field = ParseFieldDef(child, schemaManager);
                // One failed child discards the whole composite, including the children already
                // parsed.
                if (field == null)
                    return null;

                if (field.getType() == FT_TRISTATE)
                    result.m_flags.Add(field);
                else
                    result.m_fields.Add(field);
            }
            return result;
        }

        /// <summary>
        /// A single composite field named name that holds this external composite's fields.
        /// </summary>
        public CCompositeFieldDef CloneAs(string name)
        {
            CCompositeFieldDef result = new CCompositeFieldDef();
            result.m_type = FT_COMPOSITE;
            result.m_strName = name;
            // The clone shares these list objects, so adding to either shows in both; maxOccurs,
            // fixedSize and nativeType are not copied and keep the constructor values 1, false and
            // false.
            result.m_fields = m_fields;
            result.m_flags = m_flags;
            result.m_FlagWidth = m_FlagWidth;
            result.m_NumType = m_NumType;
            return result;
        }

        public override bool OutputStructure(TextWriter output, int tabLevel)
        {
            if (ShouldBeIgnored())
                return true;

            bool repeats = (m_MaxOccurs != 1);
            // A nested repeating field gets a count member declared just before its struct, typed
            // by numType.
            if (tabLevel > 0 && repeats)
                output.WriteLine(Tabs(tabLevel) + getTypeString(GetFieldType(m_NumType)) + " num" + m_strName + ";");

            // At the top level the struct takes the field's name; nested, the type is t plus the
            // name. Example: name Wheel, maxOccurs 4 at tabLevel 1 gives numWheel, struct tWheel
            // and member Wheel[4].
            output.WriteLine(Tabs(tabLevel) + "struct " + (tabLevel > 0 ? "t" : "") + m_strName);
            output.WriteLine(Tabs(tabLevel) + "{");
            if (m_flags.Count > 0)
                output.WriteLine(Tabs(tabLevel + 1) + "rage::u" + m_FlagWidth + " Flags;");
            for (int i = 0; i < m_fields.Count; i++)
            {
                (m_fields[i] as CFieldDef).OutputStructure(output, tabLevel + 1);
            }

            if (tabLevel == 0)
                output.WriteLine("};" + Environment.NewLine);
            else
                output.WriteLine(Tabs(tabLevel) + "} " + m_strName + (repeats ? "[" + m_MaxOccurs + "]" : "") + ";");
            return true;
        }

        /// <summary>
        /// Writes the occurrences of this field among the children of node: the count first when
        /// it repeats, maxOccurs entries when fixed size (missing ones from defaults), and for each
        /// entry its tristate flag word, then its other fields. More occurrences than maxOccurs is
        /// an error.
        /// </summary>
        public bool Compile(XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler cs)
        {
            // Only direct children with this exact name count, in document order.
            ArrayList occurrences = new ArrayList();
            if (node != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == m_strName)
                        occurrences.Add(child);
                }
            }

            bool repeats = (m_MaxOccurs != 1);
            // Fewer occurrences than maxOccurs is allowed; the shortfall is filled below.
            if (occurrences.Count > m_MaxOccurs)
            {
                CErrorManager.GetErrorManager().HandleError(occurrences.Count + " occurrences of " + m_strName + ", more than maxOccurs " + m_MaxOccurs);
                return false;
            }

            bool bigEndian = cs.IsOutputBigEndian();
            // Alignment comes before the count, so a repeating field's count starts on the
            // composite's alignment.
            if (!objectDef.GetIsPacked())
                AlignOutputToField(output, GetAlignment());
            if (repeats)
                WriteValue(output, (ulong)occurrences.Count, GetFieldSize(m_NumType), bigEndian);

            // Example: maxOccurs 4 with 2 elements gives 2 entries without fixedSize and 4 with
            // it; maxOccurs 1 gives 1 entry, from defaults when the element is absent.
            int entries = (repeats && !m_FixedSize) ? occurrences.Count : m_MaxOccurs;
            for (int entry = 0; entry < entries; entry++)
            {
                // Entries past the found elements get a null node, so their children write default
                // values.
                XmlNode entryNode = (entry < occurrences.Count) ? occurrences[entry] as XmlNode : null;

                if (m_flags.Count > 0)
                {
                    ulong flags = 0;
                    for (int i = 0; i < m_flags.Count; i++)
                    {
                        CFieldDef flag = m_flags[i] as CFieldDef;
                        // Each tristate takes two bits. Example: if the first flag gives 1 and the
                        // second 2, the word is 1 | (2 << 2) = 9.
                        flags |= (ulong)flag.GetTristateValue(FindChild(entryNode, flag.getName())) << (2 * i);
                    }
                    WriteValue(output, flags, (uint)m_FlagWidth / 8, bigEndian);
                }

                for (int i = 0; i < m_fields.Count; i++)
                {
                    CFieldDef field = m_fields[i] as CFieldDef;
                    if (field.ShouldBeIgnored())
                        continue;

                    // A nested composite gets the entry node itself because it finds its own
                    // occurrences among that node's children; other fields get their own child
                    // element, or null when it is absent.
                    bool compiled = (field is CCompositeFieldDef)
                        ? (field as CCompositeFieldDef).Compile(entryNode, output, objectDef, cs)
                        : field.Serialise(FindChild(entryNode, field.getName()), output, objectDef, cs);
                    // The first failing child stops the compile; bytes already written stay in the
                    // output.
                    if (!compiled)
                        return false;
                }
            }
            return true;
        }

        private static XmlNode FindChild(XmlNode node, string name)
        {
            // A null entry node gives null for every child lookup without calling FindChildNode.
            return (node == null) ? null : CUtility.FindChildNode(node, name);
        }
    }
}
