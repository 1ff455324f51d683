/*
 * Drives MResampler over generated mono 16-bit sine waves: WriteWave builds the file, Props builds
 * the WaveProperties, and Run writes a project settings file with XBOX360 and PC entries at
 * 128-sample alignment, runs the resampler on the given platform and returns the same properties
 * it updated. The tests then check the resampled data and rate, loops moved to alignment multiples
 * with the rate adjusted to keep the pitch, the cases left alone, and the error for missing
 * properties.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Xml.Linq;
    using Audio;
    using audAssetBuilderProperties;
    using Xunit;

    public class ResamplerTests
    {
        /// <summary>
        /// Writes a RIFF WAVE file: a 16-byte fmt chunk for PCM mono at the given rate with 2-byte
        /// frames, a data chunk of sin(i * 0.05) at amplitude 8000, and, when loop points are
        /// given, an smpl chunk with one loop per pair of points.
        /// </summary>
        internal static string WriteWave(int rate, int samples, params uint[] loopPoints)
        {
            string path = Path.GetTempFileName();
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The smpl chunk is 8 header bytes, 36 fixed bytes and 24 per loop, 12 per point:
                // two points give 68, of which 60 is the chunk's own size.
                int smpl = loopPoints.Length == 0 ? 0 : 8 + 36 + (12 * loopPoints.Length);
                w.Write(0x46464952);
                // The RIFF size counts everything after this field: 4 for the form type, 24 for
                // fmt, 8 plus the data bytes, and the smpl chunk, which sums to 36 + samples * 2 +
                // smpl.
                w.Write(36 + (samples * 2) + smpl);
                w.Write(0x45564157);
                w.Write(0x20746d66);
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(0x61746164);
                w.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    w.Write((short)(8000 * Math.Sin(i * 0.05)));
                }

                if (smpl > 0)
                {
                    w.Write(0x6c706d73);
                    w.Write(smpl - 8);
                    w.Write(new byte[28]);
                    w.Write(loopPoints.Length / 2);
                    w.Write(0);
                    for (int i = 0; i < loopPoints.Length; i += 2)
                    {
                        // Each loop: 8 zero bytes, start and end as sample indices, then 8 more
                        // zero bytes.
                        w.Write(0L);
                        w.Write(loopPoints[i]);
                        w.Write(loopPoints[i + 1]);
                        w.Write(0L);
                    }
                }
            }

            return path;
        }

        private static WaveProperties Props(string builtAsset)
        {
            // The given elements go before the fixed Compression 60, so a Compression passed in
            // comes first in the node.
            return new WaveProperties(XElement.Parse("<WaveProperties><BuiltAsset><Name>W.WAV</Name>" + builtAsset + "<Compression>60</Compression></BuiltAsset></WaveProperties>"));
        }

        private static WaveProperties Run(WaveFile wave, WaveProperties properties, string platform = "XBOX360")
        {
            string settings = Path.GetTempFileName();
            File.WriteAllText(settings, "<ProjectSettings><Platform Tag='XBOX360' Encoder='XMAENCODER' AlignmentSamples='128'/><Platform Tag='PC' Encoder='PCMENCODER' AlignmentSamples='128'/></ProjectSettings>");
            MResampler resampler = new MResampler { WaveFile = wave, WaveProperties = properties, ProjectSettingsPath = settings, Platform = platform };
            resampler.Run();
            resampler.Dispose();
            return properties;
        }

        [Fact]
        public void ResamplesToTheBuiltRate()
        {
            string path = WriteWave(44100, 44100);
            WaveFile wave = new WaveFile(path);
            WaveProperties properties = Run(wave, Props("<SampleRate>32000</SampleRate>"));
            string saved = Path.GetTempFileName();
            wave.Save(saved);

            WaveFile built = new WaveFile(saved);
            Assert.Equal(32000u, built.Format.SampleRate);
            Assert.Equal(32000u, built.Data.NumSamples);
            Assert.Equal(44100, properties.SourceAsset.SampleRate);
            // 44100 source samples of 2 bytes each give 88200.
            Assert.Equal(88200, properties.SourceAsset.Size);
            Assert.Equal(44100u, properties.SourceAsset.NumberOfSamples);
            Assert.Equal(32000u, properties.BuiltAsset.NumberOfSamplesPostResampling);
            short peak = 0;
            for (int i = 0; i < built.Data.RawData.Length; i += 2)
            {
                peak = Math.Max(peak, BitConverter.ToInt16(built.Data.RawData, i));
            }

            Assert.InRange(peak, 7500, 8500);

            // The input's sin(i * 0.05) crosses zero 44100 * 0.05 / pi times a second; so must the output.
            int crossings = 0;
            for (int i = 2; i < built.Data.RawData.Length; i += 2)
            {
                crossings += (BitConverter.ToInt16(built.Data.RawData, i - 2) < 0) != (BitConverter.ToInt16(built.Data.RawData, i) < 0) ? 1 : 0;
            }

            Assert.InRange(crossings, 700, 704);
        }

        [Theory]
        [InlineData("PC")]
        [InlineData("XBOX360")]
        public void LoopToTheLastSampleStaysInTheData(string platform)
        {
            WaveFile wave = new WaveFile(WriteWave(44100, 44102, 100, 44101));
            Run(wave, Props("<SampleRate>32000</SampleRate>"), platform);

            WaveLoop loop = wave.Sample.Loops[0];
            uint frames = wave.Data.NumSamples;
            Assert.Equal(frames - 1, loop.End);
            // The 44002-sample loop scaled by 32000/44100 is about 31928.3, kept as 31928 on PC;
            // on XBOX360 it becomes 31872, which is 249 × 128.
            Assert.Equal(platform == "PC" ? 31928u : 31872u, loop.End - loop.Start + 1);

            // The tone is about -3100 there: the last frame is resampled audio, not zero padding
            int last = BitConverter.ToInt16(wave.Data.RawData, wave.Data.RawData.Length - 2);
            Assert.InRange(last - BitConverter.ToInt16(wave.Data.RawData, wave.Data.RawData.Length - 4), -1000, 1000);
            Assert.InRange(last, -4000, -2000);
        }

        [Fact]
        public void NoRateAskedKeepsTheSourceRate()
        {
            WaveFile wave = new WaveFile(WriteWave(22050, 1000));
            WaveProperties properties = Run(wave, Props(string.Empty));
            Assert.Equal(22050, properties.BuiltAsset.SampleRate);
            Assert.Equal(1000u, wave.Data.NumSamples);
        }

        [Fact]
        public void LoopIsAlignedAndThePitchKept()
        {
            WaveFile wave = new WaveFile(WriteWave(32000, 20000, 1000, 10999));
            WaveProperties properties = Run(wave, Props(string.Empty));

            WaveLoop loop = wave.Sample.Loops[0];
            Assert.Equal(0u, loop.Start % 128);
            Assert.Equal(0u, (loop.End - loop.Start + 1) % 128);
            // The 10000-sample loop becomes 9984, 78 × 128, the multiple nearest 10000, and the
            // rate becomes 32000 × 9984 / 10000 = 31948.8, rounded to 31949, so the loop plays at
            // the same pitch.
            Assert.Equal(9984u, loop.End - loop.Start + 1);
            Assert.Equal((int)Math.Round(32000 * 9984 / 10000.0), properties.BuiltAsset.SampleRate);
            Assert.Equal(wave.Format.SampleRate, (uint)properties.BuiltAsset.SampleRate);
            Assert.Equal(wave.Data.NumSamples, properties.BuiltAsset.NumberOfSamplesPostResampling);
            Assert.Equal(1024u, loop.Start);
            // The whole wave scales to 20000 × 0.9984 = 19968 frames and the loop start 1000 to
            // about 998, so 26 frames ahead of it bring the start to 1024, a multiple of 128.
            Assert.Equal(1024u - 998u + 19968u, wave.Data.NumSamples);
        }

        [Fact]
        public void Mp3AlignsTo1152()
        {
            WaveFile wave = new WaveFile(WriteWave(32000, 20000, 0, 9999));
            Run(wave, Props("<CompressionType>mp3</CompressionType>"));
            // mp3 compression aligns to 1152 instead of 128: 10000 lies nearer 9 × 1152 = 10368
            // than 8 × 1152 = 9216.
            Assert.Equal(10368u, wave.Sample.Loops[0].End - wave.Sample.Loops[0].Start + 1);
        }

        /// <summary>
        /// Each case keeps the loops and rate as written: the PC platform, a Compression of 101,
        /// and a wave with two loops.
        /// </summary>
        [Theory]
        [InlineData("PC", "", new uint[] { 1000, 10999 })]
        [InlineData("XBOX360", "<Compression>101</Compression>", new uint[] { 1000, 10999 })]
        [InlineData("XBOX360", "", new uint[] { 1000, 10999, 12000, 12999 })]
        public void LoopsAreLeftWhereNoAlignmentApplies(string platform, string builtAsset, uint[] loops)
        {
            WaveFile wave = new WaveFile(WriteWave(32000, 20000, loops));
            WaveProperties properties = Run(wave, Props(builtAsset), platform);
            Assert.Equal(1000u, wave.Sample.Loops[0].Start);
            Assert.Equal(10999u, wave.Sample.Loops[0].End);
            Assert.Equal(32000, properties.BuiltAsset.SampleRate);
        }

        [Fact]
        public void ShortWaveIsOnlyRecorded()
        {
            // 100 samples are too few to resample here: the rate and loop stay as written and only
            // the sample count is recorded.
            WaveFile wave = new WaveFile(WriteWave(44100, 100, 10, 50));
            WaveProperties properties = Run(wave, Props("<SampleRate>32000</SampleRate>"));
            Assert.Equal(44100u, wave.Format.SampleRate);
            Assert.Equal(100u, properties.BuiltAsset.NumberOfSamplesPostResampling);
            Assert.Equal(10u, wave.Sample.Loops[0].Start);
        }

        [Fact]
        public void MissingWavePropertiesThrowsWithTheFileName()
        {
            string path = WriteWave(44100, 1000);
            Exception e = Assert.Throws<Exception>(() => Run(new WaveFile(path), null));
            Assert.Contains(path, e.Message);
        }
    }
}
