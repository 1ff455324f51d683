// Stand-in for the host's wave file, which can't be had here: a RIFF PCM reader and writer that
// keeps the fmt and data chunks and the smpl chunk's loops, and passes over every other chunk.
namespace Audio
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class WaveFormat
    {
        public ushort Channels { get; set; }

        public uint SampleRate { get; set; }

        public ushort BitsPerSample { get; set; }

        public int BlockAlign
        {
            get { return Channels * (BitsPerSample / 8); }
        }
    }

    public class WaveData
    {
        private readonly WaveFormat m_format;

        public WaveData(WaveFormat format, byte[] rawData)
        {
            m_format = format;
            RawData = rawData;
        }

        public byte[] RawData { get; set; }

        public uint NumSamples
        {
            get { return (uint)(RawData.Length / m_format.BlockAlign); }
        }
    }

    public class WaveLoop
    {
        public uint Start { get; set; }

        public uint End { get; set; }
    }

    public class WaveSample
    {
        public WaveSample()
        {
            Loops = new List<WaveLoop>();
        }

        public List<WaveLoop> Loops { get; private set; }
    }

    public class WaveFile
    {
        public WaveFile(string fileName)
        {
            FileName = fileName;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (ReadTag(reader) != "RIFF")
                {
                    throw new InvalidDataException(fileName + " is not a RIFF file");
                }

                reader.ReadUInt32();
                if (ReadTag(reader) != "WAVE")
                {
                    throw new InvalidDataException(fileName + " is not a WAVE file");
                }

                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string tag = ReadTag(reader);
                    uint size = reader.ReadUInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (tag == "fmt ")
                    {
                        if (reader.ReadUInt16() != 1)
                        {
                            throw new InvalidDataException(fileName + " is not PCM");
                        }

                        Format = new WaveFormat { Channels = reader.ReadUInt16(), SampleRate = reader.ReadUInt32() };
                        reader.ReadUInt32();
                        reader.ReadUInt16();
                        Format.BitsPerSample = reader.ReadUInt16();
                    }
                    else if (tag == "data")
                    {
                        Data = new WaveData(Format, reader.ReadBytes((int)size));
                    }
                    else if (tag == "smpl")
                    {
                        reader.ReadBytes(28);
                        uint loops = reader.ReadUInt32();
                        reader.ReadUInt32();
                        Sample = new WaveSample();
                        for (uint i = 0; i < loops; i++)
                        {
                            reader.ReadBytes(8);
                            Sample.Loops.Add(new WaveLoop { Start = reader.ReadUInt32(), End = reader.ReadUInt32() });
                            reader.ReadBytes(8);
                        }
                    }

                    reader.BaseStream.Position = next;
                }
            }

            if (Format == null || Data == null)
            {
                throw new InvalidDataException(fileName + " has no fmt or data chunk");
            }
        }

        public string FileName { get; set; }

        public WaveFormat Format { get; private set; }

        public WaveData Data { get; private set; }

        public WaveSample Sample { get; set; }

        public void Save(string fileName)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                int smplSize = Sample == null ? 0 : 8 + 36 + (24 * Sample.Loops.Count);
                int dataSize = Data.RawData.Length;
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(4 + 24 + 8 + dataSize + (dataSize & 1) + smplSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((ushort)1);
                writer.Write(Format.Channels);
                writer.Write(Format.SampleRate);
                writer.Write((uint)(Format.SampleRate * Format.BlockAlign));
                writer.Write((ushort)Format.BlockAlign);
                writer.Write(Format.BitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                writer.Write(Data.RawData);
                if ((dataSize & 1) != 0)
                {
                    writer.Write((byte)0);
                }

                if (Sample != null)
                {
                    writer.Write(Encoding.ASCII.GetBytes("smpl"));
                    writer.Write(smplSize - 8);
                    writer.Write(0L);
                    writer.Write(1000000000u / Format.SampleRate);
                    writer.Write(60u);
                    writer.Write(0L);
                    writer.Write(0u);
                    writer.Write(Sample.Loops.Count);
                    writer.Write(0);
                    foreach (WaveLoop loop in Sample.Loops)
                    {
                        writer.Write(0L);
                        writer.Write(loop.Start);
                        writer.Write(loop.End);
                        writer.Write(0L);
                    }
                }
            }
        }

        private static string ReadTag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
