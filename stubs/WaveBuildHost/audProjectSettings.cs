// Stand-in for the host's project settings, which can't be had here. Reads the plainest form:
// <ProjectSettings><Platform Tag="PS3" Encoder="MP3ENCODER" AlignmentSamples="1152"/>...</ProjectSettings>
namespace rage
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    public class PlatformSetting
    {
        public string Tag { get; set; }

        public string Encoder { get; set; }

        public int AlignmentSamples { get; set; }
    }

    public class audProjectSettings
    {
        private readonly XDocument m_document;

        private PlatformSetting m_current;

        public audProjectSettings(string path)
        {
            m_document = XDocument.Load(path);
        }

        public void SetCurrentPlatformByTag(string tag)
        {
            XElement platform = m_document.Root.Elements("Platform")
                .FirstOrDefault(e => string.Compare((string)e.Attribute("Tag"), tag, true) == 0);
            if (platform == null)
            {
                throw new ArgumentException("No platform with tag " + tag + " in the project settings");
            }

            m_current = new PlatformSetting
            {
                Tag = (string)platform.Attribute("Tag"),
                Encoder = (string)platform.Attribute("Encoder"),
                AlignmentSamples = (int)platform.Attribute("AlignmentSamples")
            };
        }

        public PlatformSetting GetCurrentPlatform()
        {
            return m_current;
        }
    }
}
