using System;
using System.Xml;

namespace rage
{
    public class CSimpleFieldDef : CFieldDef
    {
        private int m_Length;

        public CSimpleFieldDef()
            : base()
        {

        }

        /// <summary>
        /// A missing node, empty text or text equal to the default all count as default.
        /// </summary>
        public override bool IsDefaultValue(XmlNode node)
        {
	        return (node == null || node.InnerText == null ||
		        node.InnerText.Length == 0 ||
                node.InnerText.Equals(getDefaultValue()));
        }

        public override uint GetAlignment()
        {
            uint defAlignment = GetAlignment(m_type);
            // Uses the larger of the type's natural alignment and the configured one.
            return ((defAlignment > m_Alignment) ? defAlignment : m_Alignment);
        }

        public String GetValue(XmlNode node)
        {
	        return (IsDefaultValue(node) ?	getDefaultValue() :	node.InnerText);
        }
    }
}
