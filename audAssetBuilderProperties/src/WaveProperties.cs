namespace audAssetBuilderProperties
{
    using System.Xml.Linq;

    /// <summary>
    /// Wraps one WaveProperties element: its SourceAsset and BuiltAsset children, each added when
    /// missing so that the builders can fill them in.
    /// </summary>
    public class WaveProperties
    {
        /// <summary>
        /// Codec choices stored in BuiltAsset.Compression above its 1 - 100 quality range.
        /// </summary>
        public enum AudioCompression
        {
            COMPRESSION_IMAADPCM = 101
        }

        public WaveProperties(XElement node)
        {
            this.SourceAsset = new SourceAsset(ChildOf(node, "SourceAsset"));
            this.BuiltAsset = new BuiltAsset(ChildOf(node, "BuiltAsset"));
        }

        public SourceAsset SourceAsset { get; private set; }

        public BuiltAsset BuiltAsset { get; private set; }

        private static XElement ChildOf(XElement node, string name)
        {
            XElement child = node.Element(name);
            if (child == null)
            {
                child = new XElement(name);
                node.Add(child);
            }

            return child;
        }
    }
}
