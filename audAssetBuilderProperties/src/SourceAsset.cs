/*
 * Presents one XML element describing a source audio file as typed properties that read and write
 * that element in place, following the same pattern as the built asset. The constructor caches the
 * first descendant of each name, getters parse the cached element's text with no fallbacks, and
 * setters append a missing element to the node before writing. The sample-rate and size setters
 * check their ranges before touching the XML, so a rejected value leaves the node unchanged.
 */
namespace audAssetBuilderProperties
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    public class SourceAsset
    {
        #region Private fields
        /// <summary>
        /// Every element a setter creates is appended here as a direct child.
        /// </summary>
        private readonly XElement m_sourceNode;

        private XElement m_granular;

        private XElement m_name;

        private XElement m_numOfSamples;

        private XElement m_path;

        private XElement m_sampleRate;

        private XElement m_size;
        #endregion

        #region Constructors and finalizers

        /// <summary>
        /// Each lookup searches all depths and keeps the first match; missing elements leave fields
        /// null, and every getter here then needs its element present.
        /// </summary>
        public SourceAsset(XElement node)
        {
            this.m_sourceNode = node;
            this.m_name = node.Descendants("Name").FirstOrDefault();													// Required
            this.m_path = node.Descendants("Path").FirstOrDefault();													// Required
            this.m_size = node.Descendants("Size").FirstOrDefault();														// Required
            this.m_sampleRate = node.Descendants("SampleRate").FirstOrDefault();										// Required
            this.m_numOfSamples = node.Descendants("NumberOfSamples").FirstOrDefault();									// Required
            this.m_granular = node.Descendants("Granular").FirstOrDefault();											// Required
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this source asset is granular.
        /// </summary>
        public bool Granular
        {
            get
            {
                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace; the "yes"/"no" text used by the built asset's flags throws
                // FormatException here.
                return bool.Parse(this.m_granular.Value);
            }

            set
            {
                if (this.m_granular == null)
                {
                    this.m_granular = new XElement("Granular");
                    this.m_sourceNode.Add(this.m_granular);
                }

                // bool.ToString writes "True" or "False", which the getter's bool.Parse reads
                // back.
                this.m_granular.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name.Value;
            }

            set
            {
                if (this.m_name == null)
                {
                    this.m_name = new XElement("Name");
                    this.m_sourceNode.Add(this.m_name);
                }

                this.m_name.Value = value;
            }
        }

        /// <summary>
        /// Gets the number of samples.
        /// </summary>
        public uint NumberOfSamples
        {
            get
            {
                // Unsigned parse, so a negative stored value throws OverflowException.
                return uint.Parse(this.m_numOfSamples.Value);
            }

            set
            {
                if (this.m_numOfSamples == null)
                {
                    this.m_numOfSamples = new XElement("NumberOfSamples");
                    this.m_sourceNode.Add(this.m_numOfSamples);
                }

                this.m_numOfSamples.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path
        {
            get
            {
                // Returned exactly as stored; neither accessor checks or normalises the path.
                return this.m_path.Value;
            }

            set
            {
                if (this.m_path == null)
                {
                    this.m_path = new XElement("Path");
                    this.m_sourceNode.Add(this.m_path);
                }

                this.m_path.Value = value;
            }
        }

        /// <summary>
        /// Gets the sample rate.
        /// </summary>
        public int SampleRate
        {
            get
            {
                // Requires the SampleRate element, since the getter has no fallback.
                return int.Parse(this.m_sampleRate.Value);
            }

            set
            {
                // As in BuiltAsset, the range is 1000 to 96000 inclusive, and it is checked before
                // the element is added.
                if (value < 1000 || value > 96000)
                {
                    throw new System.ArgumentException("Sample rate out-with expected range: expected 1000 - 96000, got " + value);
                }

                if (this.m_sampleRate == null)
                {
                    this.m_sampleRate = new XElement("SampleRate");
                    this.m_sourceNode.Add(this.m_sampleRate);
                }

                this.m_sampleRate.Value = value.ToString();
            }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public int Size
        {
            get
            {
                // Parsed as an int, so a stored value above int.MaxValue throws OverflowException.
                return int.Parse(this.m_size.Value);
            }

            // The upper limit is 1024 * 1024 * 600 = 629145600 bytes, so 629145600 is stored and
            // 629145601 throws; the value is a signed int, so both zero and negatives are
            // rejected.
            set
            {
                // Restricting source asset size to 600MBs seems a safe maximum.. we already restrict uncompressed dumps at 100MB
                if (value <= 0 || value > 1024 * 1024 * 600)
                {
                    throw new System.ArgumentException("Source Asset - Size out-with expected range: " + value);
                }

                if (this.m_size == null)
                {
                    this.m_size = new XElement("Size");
                    this.m_sourceNode.Add(this.m_size);
                }

                this.m_size.Value = value.ToString();
            }
        }
        #endregion
    }
}
