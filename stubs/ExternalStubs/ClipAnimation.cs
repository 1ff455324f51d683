// Stand-in for the outside RSG.ManagedRage.ClipAnimation library, which can't be had here. A clip
// is read from a plain XML form of this stand-in's own, which the Rex stand-in writes too:
// <Clip><Property name="P"><Attribute name="A" type="string">text</Attribute></Property></Clip>
namespace RSG.ManagedRage.ClipAnimation
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    public class MClip
    {
        private List<MProperty> m_properties = new List<MProperty>();

        public MClip(ClipType type)
        {
        }

        public enum ClipType
        {
            eClipTypeAnimation
        }

        public static void Init()
        {
        }

        public bool Load(string path)
        {
            m_properties = XDocument.Load(path).Root.Elements("Property").Select(p => new MProperty(p)).ToList();
            return true;
        }

        public MProperty[] GetProperties()
        {
            return m_properties.ToArray();
        }
    }

    public class MProperty
    {
        private readonly XElement m_node;

        public MProperty(XElement node)
        {
            m_node = node;
        }

        public string GetName()
        {
            return (string)m_node.Attribute("name");
        }

        public MPropertyAttribute[] GetPropertyAttributes()
        {
            return m_node.Elements("Attribute")
                .Select(a => (string)a.Attribute("type") == "string" ? new MPropertyAttributeString(a) : new MPropertyAttribute(a))
                .ToArray();
        }
    }

    public class MPropertyAttribute
    {
        protected readonly XElement m_node;

        public MPropertyAttribute(XElement node)
        {
            m_node = node;
        }

        public string GetName()
        {
            return (string)m_node.Attribute("name");
        }
    }

    public class MPropertyAttributeString : MPropertyAttribute
    {
        public MPropertyAttributeString(XElement node)
            : base(node)
        {
        }

        public string GetString()
        {
            return m_node.Value;
        }
    }
}
