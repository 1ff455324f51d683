/*
 * Checks the XML-backed property classes: bank files saved and reloaded, wave properties that hash
 * the built name, chunks keyed by upper-case name, defaults for missing elements and the range
 * checks on sizes and sample rates. The asset objects wrap an XElement and write through to it, so
 * a second wrapper over the same node sees the changes.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using audAssetBuilderProperties;
    using Xunit;

    public class PropertiesTests
    {
        [Fact]
        public void BankRoundTripKeepsEveryField()
        {
            string path = Path.GetTempFileName();
            BankProperties bank = new BankProperties();
            bank.AddWaveProperties(XElement.Parse("<WaveProperties><BuiltAsset><Name>A.WAV</Name></BuiltAsset></WaveProperties>"));
            bank.HeaderSize = 2048;
            bank.MetadataSize = 16384;
            bank.Size = 123456;
            bank.DateTime = new DateTime(2026, 12, 14, 10, 30, 0);
            bank.AwcMd5 = "abc";
            Assert.True(bank.Save(path));

            BankProperties loaded = new BankProperties(path);
            Assert.Equal(2048u, loaded.HeaderSize);
            Assert.Equal(16384u, loaded.MetadataSize);
            Assert.Equal(123456, loaded.Size);
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), loaded.DateTime);
            Assert.Equal("abc", loaded.AwcMd5);
            Assert.Equal("A.WAV", loaded.WaveProperties.Single().BuiltAsset.Name);
        }

        [Fact]
        public void NameHashIsComputedFromTheNameWithoutExtensionAndStored()
        {
            XElement node = XElement.Parse("<WaveProperties><BuiltAsset><Name>LINE_01.WAV</Name></BuiltAsset></WaveProperties>");
            WaveProperties wave = new WaveProperties(node);

            // The expected hash is taken over the name with its .WAV cut off and kept to the low
            // 29 bits by the mask.
            uint expected = new rage.ToolLib.Hash { Value = "LINE_01" }.Key & 0x1FFFFFFF;
            Assert.Equal(expected, wave.BuiltAsset.NameHash);
            // The node is changed in place: it gains a NameHash element under BuiltAsset and a
            // SourceAsset element.
            Assert.Equal(expected.ToString(), node.Element("BuiltAsset").Element("NameHash").Value);
            Assert.NotNull(node.Element("SourceAsset"));
            Assert.NotEqual(expected, new WaveProperties(XElement.Parse("<WaveProperties><BuiltAsset><Name>LINE_02.WAV</Name></BuiltAsset></WaveProperties>")).BuiltAsset.NameHash);
        }

        [Fact]
        public void ChunkMarkersAreReadBack()
        {
            string path = Path.GetTempFileName();
            BankProperties bank = new BankProperties();
            bank.AddOrUpdateChunk("data", 10);
            bank.Chunks[0].AddMarker("start", "0");
            bank.Chunks[0].AddMarker("end", "1500");
            // A name differing only in case updates the existing chunk instead of adding one, so
            // Chunks[0] now has size 20.
            bank.AddOrUpdateChunk("DATA", 20);
            Assert.Equal(20, bank.Chunks[0].Size);
            bank.Save(path);

            ChunkProperties chunk = new BankProperties(path).Chunks.Single();
            Assert.Equal(new[] { "start", "end" }, chunk.ChunkMarkers.Select(m => m.Name));
            // Markers keep their insertion order, and TimeMs is held as the text given.
            Assert.Equal(new[] { "0", "1500" }, chunk.ChunkMarkers.Select(m => m.TimeMs));
        }

        [Fact]
        public void ChunkNamesAreFoldedToUpperCase()
        {
            XElement node = new XElement("BuiltAsset");
            BuiltAsset asset = new BuiltAsset(node);
            asset.AddOrUpdateChunk("data", 10);
            asset.AddOrUpdateChunk("DATA", 20);

            Assert.Equal("DATA", asset.Chunks.Single().Name);
            Assert.Equal(20, asset.Chunks.Single().Size);
            // A new BuiltAsset over the same node reads size 20, so the update was written into
            // the XML.
            Assert.Equal(20, new BuiltAsset(node).Chunks.Single().Size);
        }

        [Fact]
        public void MissingNodesReadAsDefaults()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<BankProperties><Waves/></BankProperties>");
            // Only an empty Waves element is present, so every value below comes from the getters'
            // defaults, 8192 in the case of MetadataSize.
            BankProperties bank = new BankProperties(path);
            Assert.Equal(0u, bank.HeaderSize);
            Assert.Equal(8192u, bank.MetadataSize);
            Assert.Equal(0, bank.Size);
            Assert.Equal(DateTime.MinValue, bank.DateTime);
            Assert.Null(bank.AwcMd5);

            BuiltAsset asset = new BuiltAsset(XElement.Parse("<BuiltAsset><Name>X</Name></BuiltAsset>"));
            Assert.Equal(60, asset.Compression);
            Assert.Equal(string.Empty, asset.CompressionType);
            Assert.False(asset.HasValidSampleRate());
        }

        [Fact]
        public void OutOfRangeValuesThrow()
        {
            BuiltAsset built = new BuiltAsset(new XElement("BuiltAsset"));
            SourceAsset source = new SourceAsset(new XElement("SourceAsset"));
            // The built size must be from 1 to 100 MiB: 0 and 104857601 throw.
            Assert.Throws<ArgumentException>(() => built.Size = 0);
            Assert.Throws<ArgumentException>(() => built.Size = (1024 * 1024 * 100) + 1);
            // A rate of 999 or 96001 is rejected, while 96000 is accepted below.
            Assert.Throws<ArgumentException>(() => built.SampleRate = 999);
            Assert.Throws<ArgumentException>(() => built.SampleRate = 96001);
            Assert.Throws<ArgumentException>(() => source.Size = 0);
            // The source side allows sizes up to 600 MiB, six times the built limit.
            Assert.Throws<ArgumentException>(() => source.Size = (1024 * 1024 * 600) + 1);
            Assert.Throws<ArgumentException>(() => source.SampleRate = 96001);
            built.SampleRate = 96000;
            source.Size = 1;
            Assert.Equal(96000, built.SampleRate);
        }
    }
}
