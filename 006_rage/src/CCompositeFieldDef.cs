using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace rage
{
    /// <summary>
    /// Composite field made of child fields; when it repeats without a fixed size it is written
    /// after the rest of its structure rather than inline.
    /// </summary>
    public class CCompositeFieldDef : CFieldDef
    {
        private ArrayList m_fields;
        private ArrayList m_flags;
        private int m_MaxOccurs;
        private int m_FlagWidth;

        private String m_NumType ;
        private bool m_FixedSize;

        private bool m_NativeType;
        private bool m_OverrideShouldBeAtEndOfStruct;

        public CCompositeFieldDef()
            : base()
        {
            m_MaxOccurs = 1;
            m_FixedSize = false;
            m_NativeType = false;
            m_OverrideShouldBeAtEndOfStruct = false;
        }

        /// <summary>
        /// Inline pass: writes nothing for end-of-struct fields, which FinishCompilation writes
        /// instead, so each field is compiled in only one of the two passes.
        /// </summary>
        public override bool Serialise(XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler cs)         
        {
            // Inline compilation is given the parent of the node.
            if (!ShouldBeAtEndOfStruct())
                return Compile(node != null ? node.ParentNode : null, output, objectDef, cs);
            else
                return true;
        }

        public override bool FinishCompilation(XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler cs)
        {
            if (ShouldBeAtEndOfStruct())
                return Compile(node, output, objectDef, cs);
            else
                return true;
        }

        public override uint GetAlignment()
        {
            // Units 9 and 10 always align to 16, ignoring flags and children.
            if ((m_units == 9) ||
                (m_units == 10))
            {
                return 16;
            }
            else
            {
                uint maxAlignment = m_Alignment;

                // Flag width is in bits: a width of 32 gives 4 bytes; a width of zero or less
                // counts as 1 byte.
                uint flagBytes = (m_FlagWidth > 0) ? (uint)(m_FlagWidth / 8) : 1u;

                maxAlignment = (flagBytes > maxAlignment) ? flagBytes : maxAlignment;

	            // Alignment is the largest of the own setting, the flag bytes and every child that
	            // is not ignored.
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

       
        /// <summary>
        /// Only variable-length repeats move to the end: MaxOccurs other than 1 and not fixed size;
        /// the override forces inline placement.
        /// </summary>
        public override bool ShouldBeAtEndOfStruct()
        {
            if (m_OverrideShouldBeAtEndOfStruct == true)
                return false;

            return ( ((m_MaxOccurs != 1) && !m_FixedSize) ? true : false );
        }
        

       
        /// <summary>
        /// Composite values are never treated as default.
        /// </summary>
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
    }
}
