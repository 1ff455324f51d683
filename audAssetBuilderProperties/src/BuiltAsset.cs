/*
 * Presents one XML element describing a built wave asset as typed properties that read and write
 * that element in place. The constructor caches the first descendant of each known name. Getters
 * parse the cached element's text, and setters create a missing element, append it as a direct
 * child and then write the text. Some getters fall back to a default when the element is missing,
 * while others parse at once and need it present; HasValidSize and HasValidSampleRate let callers
 * check two of these first. Chunk elements are mirrored in the Chunks list, which AddOrUpdateChunk
 * keeps in step with the XML.
 */
namespace audAssetBuilderProperties
{
    using System.Collections.Generic;
    using System;
    using System.Xml.Linq;
     
    using System.Linq;
    using System.Security.Cryptography;
    using rage.ToolLib;

    /// <summary>
    /// Shares its chunk logic with BankProperties, but searches and appends under its own node
    /// rather than under a document root.
    /// </summary>
    public class BuiltAsset : IChunkContainer
    {
        #region Private fields
        /// <summary>
        /// The wrapped node is set once and never replaced; every element a setter creates is
        /// appended to it, so edits appear in whatever tree it belongs to.
        /// </summary>
        private readonly XElement m_builtNode;

        /// <summary>
        /// Each element field below holds the first element of its name found anywhere under the
        /// node, or null; a null field is filled the first time the matching setter runs.
        /// </summary>
        private XElement m_blockSize;

        private XElement m_compression;

        private XElement m_headRoom;

        private XElement m_name;

        private XElement m_nameHash;

        private XElement m_numOfFrames;

        private XElement m_numOfSamples;

        private XElement m_numOfSamplesPostResampling;

        private XElement m_preserveTransient;

        private XElement m_disableLooping;

        private XElement m_forceInternalEncoder;

        private XElement m_markSilence;

        private XElement m_sampleRate;

        private XElement m_samplesPerFrame;

        private XElement m_size;

        private XElement m_firstPeakSample;

        private XElement m_compressionType;

        private XElement m_iterativeEncoding;
        
        private XElement m_customLipsync;

        #endregion // Private fields

        #region Constructors and finalizers

        /// <summary>
        /// Lookups use Descendants, so an element nested at any depth counts and only the first
        /// match for each name is kept; a missing element just leaves its field null.
        /// </summary>
        public BuiltAsset(XElement node)
        {
            this.m_builtNode = node;
            this.m_name = node.Descendants("Name").FirstOrDefault();												// Required
            this.m_nameHash = node.Descendants("NameHash").FirstOrDefault();											// Required
            this.m_size = node.Descendants("Size").FirstOrDefault();														// Required
            this.m_sampleRate = node.Descendants("SampleRate").FirstOrDefault();										// Required
            this.m_headRoom = node.Descendants("HeadRoom").FirstOrDefault();											// Required
            this.m_compression = node.Descendants("Compression").FirstOrDefault();										// Required
            this.m_compressionType = node.Descendants("CompressionType").FirstOrDefault();
            this.m_blockSize = node.Descendants("BlockSize").FirstOrDefault();											// Required
            this.m_samplesPerFrame = node.Descendants("SamplesPerFrame").FirstOrDefault();								// Required

            this.m_numOfFrames = node.Descendants("NumberOfFrames").FirstOrDefault();									// Not required
            this.m_numOfSamples = node.Descendants("NumberOfSamples").FirstOrDefault();									// Not required
            this.m_numOfSamplesPostResampling = node.Descendants("NumberOfSamplesPostResampling").FirstOrDefault();	// Not required
            this.m_preserveTransient = node.Descendants("PreserveTransient").FirstOrDefault();							// Not required
            this.m_disableLooping = node.Descendants("DisableLooping").FirstOrDefault();								// Not required
            this.m_forceInternalEncoder = node.Descendants("ForceInternalEncoder").FirstOrDefault();									// Not required
            this.m_markSilence = node.Descendants("MarkSilence").FirstOrDefault();										// Not required
            this.m_firstPeakSample = node.Descendants("FirstPeakSample").FirstOrDefault();								// Not required
            
            this.m_iterativeEncoding = node.Descendants("IterativeEncoding").FirstOrDefault();							// Not required
            this.m_customLipsync = node.Descendants("CustomLipsync").FirstOrDefault();							// Not required
            this.Chunks = new List<ChunkProperties>();
            // Chunk elements at any depth are wrapped, in document order; AddOrUpdateChunk later
            // searches only the direct Chunk children of the node.
            foreach (XElement chunkEl in node.Descendants("Chunk").ToList())
            {
                this.Chunks.Add(new ChunkProperties(chunkEl));
            }
        }

        #endregion

        #region Public Properties

        public string Name
        {
            // Requires a Name element, since there is no fallback; the Compression warning and the
            // derived NameHash both read this value.
            get
            {
                return this.m_name.Value;
            }

            set
            {
                if (this.m_name == null)
                {
                    this.m_name = new XElement("Name");
                    this.m_builtNode.Add(this.m_name);
                }

                this.m_name.Value = value;
            }
        }

        public uint NameHash
        {
            get
            {
                // With no NameHash element, the hash is derived from Name and stored through the
                // setter, so this read adds a NameHash element to the XML and later reads parse
                // that stored text.
                if (this.m_nameHash == null)
                {
                    // Lets compute NameHash from this.Name manually.
                    if (this.m_name != null)
                    {
                        // Every occurrence of the upper-case extensions is removed,
                        // case-sensitively: "FOO.WAV" becomes "FOO", while "foo.wav" is hashed
                        // unchanged.
                        string name = this.m_name.Value.Replace(".WAV", String.Empty).Replace(".MID", String.Empty);
                        rage.ToolLib.Hash hash = new rage.ToolLib.Hash { Value = name };
                        // The mask keeps the low 29 bits, so the stored hash is at most 536870911;
                        // a key of 0xFFFFFFFF is stored as 536870911 (0x1FFFFFFF).
                        NameHash = (hash.Key & 0x1FFFFFFF);
                    }
                    else
                    {
                        // With neither a NameHash nor a Name element, there is nothing to derive
                        // the hash from.
                        throw new System.Exception("Name is null");
                    }
                }
                // Parses the stored text back, so a non-numeric NameHash in the source XML throws
                // FormatException here.
                return uint.Parse(this.m_nameHash.Value);
            }

            set
            {
                if (this.m_nameHash == null)
                {
                    this.m_nameHash = new XElement("NameHash");
                    this.m_builtNode.Add(this.m_nameHash);
                }

                this.m_nameHash.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the size of the built wave..
        /// </summary>
        public uint Size
        {
            get
            {
                // Requires the Size element; HasValidSize reports whether it exists.
                return uint.Parse(this.m_size.Value);
            }

            // The parameter is unsigned, so the value <= 0 test rejects only zero.
            set
            {
                // The accepted range is 1 to 104857600 bytes (1024 * 1024 * 100 = 100 MB). The
                // check comes first, so a rejected value leaves the XML as it was.
                if (value <= 0 || value > 1024 * 1024 * 100)
                {
                    throw new System.ArgumentException("Built Asset - Size out-with expected range: " + value);
                }

                if (this.m_size == null)
                {
                    this.m_size = new XElement("Size");
                    this.m_builtNode.Add(this.m_size);
                }

                this.m_size.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the sample rate.
        /// </summary>
        public int SampleRate
        {
            get
            {
                // Requires the SampleRate element; HasValidSampleRate reports whether it exists.
                return int.Parse(this.m_sampleRate.Value);
            }

            set
            {
                // Accepted range is 1000 to 96000 inclusive. As with Size, a rejected value adds no
                // element.
                if (value < 1000 || value > 96000)
                {
                    throw new System.ArgumentException("Sample rate out-with expected range: expected 1000 - 96000, got " + value);
                }

                if (this.m_sampleRate == null)
                {
                    this.m_sampleRate = new XElement("SampleRate");
                    this.m_builtNode.Add(this.m_sampleRate);
                }

                this.m_sampleRate.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the head room.
        /// </summary>
        public int HeadRoom
        {
            get
            {
                // No range is checked in either direction; negative values are stored and read
                // back as they are.
                return int.Parse(this.m_headRoom.Value);
            }

            set
            {
                if (this.m_headRoom == null)
                {
                    this.m_headRoom = new XElement("HeadRoom");
                    this.m_builtNode.Add(this.m_headRoom);
                }

                this.m_headRoom.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the first peak sample.
        /// </summary>
        public int FirstPeakSample
        {
            get
            {
                // There is no default: the element exists only if the source XML had it or the
                // setter has run.
                return int.Parse(this.m_firstPeakSample.Value);
            }

            set
            {
                if (this.m_firstPeakSample == null)
                {
                    this.m_firstPeakSample = new XElement("FirstPeakSample");
                    this.m_builtNode.Add(this.m_firstPeakSample);
                }

                this.m_firstPeakSample.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the compression.
        /// </summary>
        public int Compression
        {
            get
            {
                // A missing or empty element reads as the default of 60.
                if (this.m_compression == null || string.IsNullOrEmpty(this.m_compression.Value))
                {
                    // Building the warning reads Name, so this fallback also needs the Name
                    // element.
                    Console.WriteLine("Warning: Asset {0} has no valud compression tag, defaulting to 60", Name);
                    return 60;
                }
                else
                {
                    // Whitespace-only text is not empty, so it passes the check above and reaches
                    // int.Parse.
                    return int.Parse(this.m_compression.Value);
                }
            }

            set
            {
                if (this.m_compression == null)
                {
                    this.m_compression = new XElement("Compression");
                    this.m_builtNode.Add(this.m_compression);
                }

                this.m_compression.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the compression type.
        /// </summary>
        public string CompressionType
        {
            get
            {
                if (this.m_compressionType == null)
                {
                    // A missing element reads as an empty string with no warning, the same as an
                    // element with empty text.
                    return string.Empty;
                }

                return this.m_compressionType.Value;
            }

            set
            {
                if (this.m_compressionType == null)
                {
                    this.m_compressionType = new XElement("CompressionType");
                    this.m_builtNode.Add(this.m_compressionType);
                }

                this.m_compressionType.Value = value;
            }
        }

        /// <summary>
        /// Gets the number of samples.
        /// </summary>
        public uint NumberOfSamples
        {
            get
            {
                // NumberOfSamples, NumberOfSamplesPostResampling, NumberOfFrames, SamplesPerFrame
                // and BlockSize all parse with no null check, so each needs its element present
                // before it is read.
                return uint.Parse(this.m_numOfSamples.Value);
            }

            set
            {
                if (this.m_numOfSamples == null)
                {
                    this.m_numOfSamples = new XElement("NumberOfSamples");
                    this.m_builtNode.Add(this.m_numOfSamples);
                }

                this.m_numOfSamples.Value = value.ToString();
            }
        }
        
        /// <summary>
        /// Gets the number of samples after resampling.
        /// </summary>
        public uint NumberOfSamplesPostResampling
        {
            get
            {
                // Unsigned parse, so a negative stored value throws OverflowException rather than
                // reading back.
                return uint.Parse(this.m_numOfSamplesPostResampling.Value);
            }

            set
            {
                if (this.m_numOfSamplesPostResampling == null)
                {
                    this.m_numOfSamplesPostResampling = new XElement("NumberOfSamplesPostResampling");
                    this.m_builtNode.Add(this.m_numOfSamplesPostResampling);
                }

                this.m_numOfSamplesPostResampling.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the number of frames.
        /// </summary>
        public uint NumberOfFrames
        {
            get
            {
                return uint.Parse(this.m_numOfFrames.Value);
            }

            set
            {
                if (this.m_numOfFrames == null)
                {
                    this.m_numOfFrames = new XElement("NumberOfFrames");
                    this.m_builtNode.Add(this.m_numOfFrames);
                }

                this.m_numOfFrames.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the samples per frame.
        /// </summary>
        public uint SamplesPerFrame
        {
            get
            {
                return uint.Parse(this.m_samplesPerFrame.Value);
            }

            set
            {
                if (this.m_samplesPerFrame == null)
                {
                    this.m_samplesPerFrame = new XElement("SamplesPerFrame");
                    this.m_builtNode.Add(this.m_samplesPerFrame);
                }

                this.m_samplesPerFrame.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the size of the block.
        /// </summary>
        public int BlockSize
        {
            get
            {
                return int.Parse(this.m_blockSize.Value);
            }

            set
            {
                if (this.m_blockSize == null)
                {
                    this.m_blockSize = new XElement("BlockSize");
                    this.m_builtNode.Add(this.m_blockSize);
                }

                this.m_blockSize.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether to preserve transient.
        /// </summary>
        public bool PreserveTransient
        {
            get
            {
                // Only the exact lower-case text "yes" reads true; "Yes", "true", any other text
                // or a missing element all read false.
                if (this.m_preserveTransient != null)
                {
                    return this.m_preserveTransient.Value.Equals("yes");
                }

                return false;
            }

            set
            {
                if (this.m_preserveTransient == null)
                {
                    this.m_preserveTransient = new XElement("PreserveTransient");
                    this.m_builtNode.Add(this.m_preserveTransient);
                }

                // Writes "yes" or "no", so a value set here reads back the same through the
                // getter.
                this.m_preserveTransient.Value = value ? "yes" : "no";
            }
        }

        /// <summary>
        /// Gets a value indicating whether to force the use of the internal encoder.
        /// </summary>
        public bool ForceInternalEncoder
        {
            get
            {
                // Same yes/no rule as PreserveTransient: only the exact text "yes" reads true.
                if (this.m_forceInternalEncoder != null)
                {
                    return this.m_forceInternalEncoder.Value.Equals("yes");
                }

                return false;
            }

            set
            {
                if (this.m_forceInternalEncoder == null)
                {
                    this.m_forceInternalEncoder = new XElement("ForceInternalEncoder");
                    this.m_builtNode.Add(this.m_forceInternalEncoder);
                }

                this.m_forceInternalEncoder.Value = value ? "yes" : "no";
            }
        }

        /// <summary>
        /// Gets a value indicating whether disable looping.
        /// </summary>
        public bool DisableLooping
        {
            get
            {
                // Same yes/no rule as PreserveTransient: a missing element reads false.
                if (this.m_disableLooping != null)
                {
                    return this.m_disableLooping.Value.Equals("yes");
                }

                return false;
            }

            set
            {
                if (this.m_disableLooping == null)
                {
                    this.m_disableLooping = new XElement("DisableLooping");
                    this.m_builtNode.Add(this.m_disableLooping);
                }

                this.m_disableLooping.Value = value ? "yes" : "no";
            }
        }

        /// <summary>
        /// Gets a value indicating whether to mark silence.
        /// </summary>
        public string MarkSilence
        {
            get
            {
                // Returns the raw text rather than a flag: null means the element is absent, while
                // an empty string means it is present but blank.
                if (this.m_markSilence != null)
                {
                    return this.m_markSilence.Value;
                }

                return null;
            }

            set
            {
                if (this.m_markSilence == null)
                {
                    this.m_markSilence = new XElement("MarkSilence");
                    this.m_builtNode.Add(this.m_markSilence);
                }

                this.m_markSilence.Value = value;
            }
        }

        /// <summary> Gets a value indicating whether to iterative encode this wave. </summary>
        public string IterativeEncoding
        {
            get
            {
                // Also returns raw text, with no interpretation; null means the element is absent.
                if (this.m_iterativeEncoding != null)
                {
                    return this.m_iterativeEncoding.Value;
                }

                return null;
            }

            set
            {
                if (this.m_iterativeEncoding == null)
                {
                    this.m_iterativeEncoding = new XElement("IterativeEncoding");
                    this.m_builtNode.Add(this.m_iterativeEncoding);
                }

                this.m_iterativeEncoding.Value = value;
            }
        }

        /// <summary> Gets a value indicating whether this wave has had custom lipsync applied. </summary>
        public bool CustomLipsync
        {
            get
            {
                // Same yes/no rule as PreserveTransient; a missing element reads false.
                if (this.m_customLipsync != null)
                {
                    return this.m_customLipsync.Value.Equals("yes");
                }

                return false;
            }

            set
            {
                if (this.m_customLipsync == null)
                {
                    this.m_customLipsync = new XElement("CustomLipsync");
                    this.m_builtNode.Add(this.m_customLipsync);
                }

                this.m_customLipsync.Value = value ? "yes" : "no";
            }
        }

        /// <summary>
        /// The setter is private, so the list object is created once in the constructor; callers
        /// can still change its contents, but only AddOrUpdateChunk also writes Chunk elements to
        /// the XML.
        /// </summary>
        public List<ChunkProperties> Chunks { get; private set; }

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
            // ToUpper uses the current culture; the key is what gets stored, so
            // AddOrUpdateChunk("data", 16) writes name="DATA".
            string key = name.ToUpper();
            // The match is exact against the upper-case key and covers only direct Chunk children,
            // so an existing element named "data" is not matched and a second element is added.
            XElement chunkElement = this.m_builtNode.Elements("Chunk")
                                        .FirstOrDefault(e => (e.Attribute("name") != null) && (e.Attribute("name").Value == key));
            if (null == chunkElement)
            {
                // Didnt find the chunk, so create it new and add it in.
                XElement chunkNode = new XElement("Chunk", new XAttribute("name", key), new XAttribute("size", size));
                // A new chunk goes into both the list and the XML, so the two stay the same length
                // for chunks added here.
                this.Chunks.Add(new ChunkProperties(chunkNode));
                this.m_builtNode.Add(chunkNode);
            }
            else
            {
                // Found the chunk, just update the size, through its ChunkProperties so the
                // size kept in the list changes with the XML.
                this.Chunks.First(c => c.Name == key).Size = size;
            }

            // Returns true on every path that completes; the caller gets no signal of whether the
            // chunk was added or updated.
            return true;
        }

        public bool HasValidSize()
        {
            // Checks only that the element exists, not that its text parses; call before reading
            // Size, whose getter has no fallback.
            return this.m_size != null;
        }

        public bool HasValidSampleRate()
        {
            // Presence check only, as with HasValidSize; the SampleRate getter has no fallback
            // either.
            return this.m_sampleRate != null;
        }
        #endregion
    }
}
