namespace audAssetBuilderProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Wraps one bank properties XML document; every setter writes straight into the XDocument, so
    /// Save persists whatever has been changed since load or construction.
    /// </summary>
    public class BankProperties : IChunkContainer
    {
        #region Private fields
        private readonly List<ChunkProperties> m_chunks;

        private readonly XDocument m_document;

        private readonly string m_loadedXmlPath;

        private readonly List<WaveProperties> m_waves;

        private XElement m_containerSizeNode;

        private XElement m_dateTimeNode;

        private XElement m_headerSizeNode;

        private XElement m_metadataSizeNode;

        private XElement m_wavesNode;

        private XElement m_awcMd5Node;

        #endregion
        #region Constructors and finalizers

        /// <summary>
        /// Initializes a new instance of the <see cref="BankProperties"/> class.
        /// </summary>
        public BankProperties()
        {
            // Placeholder used only in the DateTime parse error message, since this instance was
            // never loaded from disk.
            this.m_loadedXmlPath = "(n/a)";

            // Empty bank properties.
            this.m_document = new XDocument();
            // Root element is created first because every setter adds missing nodes under Root and
            // would fail on a document without one.
            this.m_document.Add(new XElement("BankProperties"));
            this.m_waves = new List<WaveProperties>();
            this.m_chunks = new List<ChunkProperties>();
            // The Waves node is created up front so AddWaveProperties finds it already in place on
            // a new bank.
            this.m_wavesNode = new XElement("Waves");
            this.m_document.Root.Add(this.m_wavesNode);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BankProperties"/> class.
        /// </summary>
        /// <param name="xmlPath">
        /// The xml path.
        /// </param>
        public BankProperties(string xmlPath)
        {
            this.m_loadedXmlPath = xmlPath;

            this.m_document = XDocument.Load(xmlPath);
            this.m_waves = new List<WaveProperties>();
            this.m_chunks = new List<ChunkProperties>();
            // Descendants searches the whole tree, so the first matching element at any depth is
            // taken; a missing node leaves the field null and the property falls back to its
            // default.
            this.m_dateTimeNode = this.m_document.Root.Descendants("DateTime").FirstOrDefault();							// This is not required, thus Defaulted
            this.m_headerSizeNode = this.m_document.Root.Descendants("HeaderSize").FirstOrDefault();							// Required
            this.m_containerSizeNode = this.m_document.Root.Descendants("ContainerSize").FirstOrDefault();					// Required
            this.m_metadataSizeNode = this.m_document.Root.Descendants("MetadataSize").FirstOrDefault();
            this.m_awcMd5Node = this.m_document.Root.Descendants("AwcMd5").FirstOrDefault();
            this.m_wavesNode = this.m_document.Root.Descendants("Waves").FirstOrDefault();									// Required
            // Each WaveProperties wraps the element inside the loaded document, so edits through
            // it land in this document.
            foreach (XElement wavePropertiesXml in this.m_document.Root.Descendants("WaveProperties"))
            {
                this.m_waves.Add(new WaveProperties(wavePropertiesXml));
            }

            // Only direct children of the root are treated as bank chunks, unlike the Descendants
            // lookups above; ToList takes a snapshot of them.
            foreach (XElement chunkEl in this.m_document.Root.Elements("Chunk").ToList())
            {
                this.m_chunks.Add(new ChunkProperties(chunkEl));
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Wave properties collection.
        /// </summary>
        public List<WaveProperties> WaveProperties
        {
            get
            {
                return this.m_waves;
            }
        }

        /// <summary>
        /// Date the bank was built.
        /// Not required but the asset builders will add this in at build time.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                // A missing DateTime node reads as DateTime.MinValue rather than an error.
                if (this.m_dateTimeNode == null)
                {
                    return DateTime.MinValue;
                }

                DateTime time;
                if (DateTime.TryParse(this.m_dateTimeNode.Value, out time))
                {
                    return time;
                }

                // A node that exists but does not parse is an error, unlike a missing node.
                throw new FormatException(string.Format("Failed to parse DateTime from bank properties {0} - value {1}", this.m_loadedXmlPath, this.m_dateTimeNode.Value));
            }

            set
            {
                if (this.m_dateTimeNode == null)
                {
                    this.m_dateTimeNode = new XElement("DateTime");
                    this.m_document.Root.Add(this.m_dateTimeNode);
                }

                // SetValue stores the date in the XML date format, which DateTime.TryParse reads
                // back on the next get.
                this.m_dateTimeNode.SetValue(value);
            }
        }

        /// <summary>
        /// Gets the header size.
        /// Controls max size for this asset bank (yea, funky).
        /// </summary>
        public uint HeaderSize
        {
            get
            {
                // A missing node reads as 0; a present but non-numeric value throws from
                // uint.Parse.
                if (this.m_headerSizeNode == null)
                {
                    return 0;
                }

                return uint.Parse(this.m_headerSizeNode.Value);
            }

            set
            {
                if (this.m_headerSizeNode == null)
                {
                    this.m_headerSizeNode = new XElement("HeaderSize");
                    // A newly created node is appended at the end of the root, after any existing
                    // children.
                    this.m_document.Root.Add(this.m_headerSizeNode);
                }

                this.m_headerSizeNode.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the metadata size.
        /// </summary>
        public uint MetadataSize
        {
            get
            {
                // A bank without a MetadataSize node reads as the default.
                if (this.m_metadataSizeNode == null)
                {
                    // standard default metadata size
                    return 8 * 1024;
                }

                return uint.Parse(this.m_metadataSizeNode.Value);
            }

            set
            {
                if (this.m_metadataSizeNode == null)
                {
                    this.m_metadataSizeNode = new XElement("MetadataSize");
                    this.m_document.Root.Add(this.m_metadataSizeNode);
                }

                this.m_metadataSizeNode.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the size.
        /// Size of bank encoded audio
        /// </summary>
        public long Size
        {
            get
            {
                // A missing ContainerSize reads as 0.
                if (this.m_containerSizeNode == null)
                {
                    return 0;
                }

                return long.Parse(this.m_containerSizeNode.Value);
            }

            set
            {
                if (this.m_containerSizeNode == null)
                {
                    this.m_containerSizeNode = new XElement("ContainerSize");
                    this.m_document.Root.Add(this.m_containerSizeNode);
                }

                this.m_containerSizeNode.Value = value.ToString();
            }
        }

        public string AwcMd5
        {
            get
            {
                if (null == this.m_awcMd5Node)
                {
                    // Null, not an empty string, means no checksum was recorded.
                    return null;
                }
                return this.m_awcMd5Node.Value;
            }
            set
            {
                if (null == this.m_awcMd5Node)
                {
                    this.m_awcMd5Node = new XElement("AwcMd5");
                    this.m_document.Root.Add(this.m_awcMd5Node);
                }
                // XElement.Value throws on null, so AwcMd5 cannot be set to null.
                this.m_awcMd5Node.Value = value;
            }
        }

        public List<ChunkProperties> Chunks
        {
            get
            {
                return this.m_chunks;
            }
        }

        /// <summary>
        /// Checked if the chunk already exists. case-insensitive.
        /// If it does, update the size.
        /// If it doesnt, we add it in.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool AddOrUpdateChunk(string name, int size)
        {
            // Names are stored upper-cased, so "data" and "DATA" match the same chunk; lookup
            // compares against the upper-cased key.
            string key = name.ToUpper();
            // Only direct children of the root are searched, matching the set loaded in the
            // constructor.
            XElement chunkElement = this.m_document.Root.Elements("Chunk")
                                        .FirstOrDefault(e => (e.Attribute("name") != null) && (e.Attribute("name").Value == key));
            if (null == chunkElement)
            {
                // Didnt find the chunk, so create it new and add it in.
                XElement chunkNode = new XElement("Chunk", new XAttribute("name", key), new XAttribute("size", size));
                // The new ChunkProperties wraps the same element that is added to the document, so
                // m_chunks and the XML stay in step.
                this.m_chunks.Add(new ChunkProperties(chunkNode));
                this.m_document.Root.Add(chunkNode);
            }
            else
            {
                // Found the chunk, just update the size, through its ChunkProperties so the
                // size kept in the list changes with the XML.
                this.m_chunks.First(c => c.Name == key).Size = size;
            }

            // The result is always true.
            return true;
        }

        /// <summary>Adds the wave properties.</summary>
        /// <param name="wavePropertiesPath">The wave properties path.</param>
        public void AddWaveProperties(string wavePropertiesPath)
        {
            // Throws if the file is missing or is not well-formed XML.
            XDocument document = XDocument.Load(wavePropertiesPath);
            this.AddWaveProperties(document.Root);
        }

        /// <summary>Adds the wave properties.</summary>
        /// <param name="node">The node.</param>
        /// <returns>The <see cref="WaveProperties"/>.</returns>
        public WaveProperties AddWaveProperties(XElement node)
        {
            // Any element with another name is ignored and null is returned, with no change to the
            // bank.
            if (node.Name == "WaveProperties")
            {
                if (this.m_wavesNode == null)
                {
                    // A loaded file without a Waves node gets one created here on the first add.
                    this.m_wavesNode = new XElement("Waves");
                    this.m_document.Root.Add(this.m_wavesNode);
                }

                // The node is deep-copied, so the caller's element and its document are left
                // untouched and later edits go to the bank's copy.
                XElement waveNode = new XElement(node);
                this.m_wavesNode.Add(waveNode);
                WaveProperties wp = new WaveProperties(waveNode);
                this.m_waves.Add(wp);
                return wp;
            }

            return null;
        }

        /// <summary>Saves Bank Properties.</summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><c>false</c> if there were any errors writing the bank properties document to disk.</returns>
        public bool Save(string filePath)
        {
            // Any exception while writing, such as a bad path or an access failure, is turned into
            // a false result.
            try
            {
                this.m_document.Save(filePath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
