// One short example a library or plug-in; the first argument picks it.
namespace examples
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using Audio;
    using audAssetPostBuilderCommon;
    using audAssetBuilderProperties;
    using Gesturelib;
    using rage;

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only an empty or unrecognised first argument reaches the usage text; each case reads
            // its own positional arguments by index.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "bank":
                    Bank(args[1], args.Skip(2).ToArray());
                    return 0;
                case "gesture":
                    Gesture(args[1]);
                    return 0;
                case "postbuild":
                    new PrintingPostBuilder(args.Skip(1).ToArray()).Run();
                    return 0;
                case "resample":
                    Resample(args[1], args[2], args[3], args[4], args[5]);
                    return 0;
                case "metadata":
                    // Only this example passes back its own result: 0 when every load and compile
                    // step succeeded, 1 otherwise.
                    return Metadata(args[1], args[2], args[3], args[4], args.Skip(5).ToList());
                default:
                    Console.Error.WriteLine("usage: examples bank OUT.xml WAVEPROPERTIES.xml... | gesture FILE.xml | postbuild OPTIONS... | resample WAVE.wav WAVEPROPERTIES.xml SETTINGS.xml PLATFORM OUT.wav | metadata SCHEMA.xml OBJECTS.xml OUT.bin HEADER.h [-bigendian] [-object NAME] [-templates TEMPLATES.xml]");
                    // Exit code 2 marks a usage error, apart from the 1 that a failed metadata
                    // compile returns.
                    return 2;
            }
        }

        private static void Bank(string outPath, string[] wavePropertiesPaths)
        {
            BankProperties bank = new BankProperties();
            foreach (string path in wavePropertiesPaths)
            {
                bank.AddWaveProperties(path);
            }

            // The sizes, hash, date and marker are sample values, set so that the reload below has
            // something to print.
            bank.HeaderSize = 2048;
            bank.Size = 123456;
            bank.MetadataSize = 16384;
            bank.DateTime = DateTime.Now;
            bank.AwcMd5 = "0123456789abcdef0123456789abcdef";
            bank.AddOrUpdateChunk("data", 4096);
            bank.Chunks[0].AddMarker("start", "0");
            bank.Save(outPath);

            // Reading the saved file into a new object prints what Save actually persisted, not
            // what the first object holds in memory.
            BankProperties loaded = new BankProperties(outPath);
            Console.WriteLine("HeaderSize {0}, MetadataSize {1}, ContainerSize {2}, DateTime {3}, AwcMd5 {4}", loaded.HeaderSize, loaded.MetadataSize, loaded.Size, loaded.DateTime, loaded.AwcMd5);
            foreach (ChunkProperties chunk in loaded.Chunks)
            {
                Console.WriteLine("Chunk {0} size {1}, markers: {2}", chunk.Name, chunk.Size, string.Join(", ", chunk.ChunkMarkers.Select(m => m.Name + "@" + m.TimeMs)));
            }

            foreach (WaveProperties wave in loaded.WaveProperties)
            {
                Console.WriteLine("Wave {0} NameHash {1}", wave.BuiltAsset.Name, wave.BuiltAsset.NameHash);
            }
        }

        private static void Gesture(string path)
        {
            bwGestureFile file = new bwGestureFile(path);
            file.Markers.Add(new bwGestureMarker("nod", 100, "left", 200u));
            // The clip runs from a quarter to three quarters of the marker's length, so a 400
            // length plays 100 to 300, at 0.8 weight with 0.1 and 0.2 blend times; the first
            // marker passes no clip.
            file.Markers.Add(new bwGestureMarker("wave", 1000, "right", 400u, new bwGestureClip(0.25f, 0.75f, 1.0f, 0.8f, 0.1f, 0.2f)));
            bwGestureSerializer serializer = new bwGestureSerializer();
            serializer.SerializeObject(file);

            foreach (bwGestureMarker marker in serializer.DeSerializeObject(path).Markers)
            {
                Console.WriteLine("{0}: Position {1}, CropPosition {2}, CropLength {3}", marker.Name, marker.Position, marker.CropPosition, marker.CropLength);
            }
        }

        private static int Metadata(string schemaPath, string objectsPath, string outPath, string headerPath, List<string> options)
        {
            // The counts printed after compiling are read from this instance.
            CErrorManager errors = new CErrorManager(false);
            // Output is big-endian only when "-bigendian" appears anywhere among the options.
            CObjectCompiler compiler = new CObjectCompiler(options.Contains("-bigendian"), null, null, false);
            bool ok = compiler.LoadTypeDefinitions(schemaPath, string.Empty, string.Empty);
            // Templates are loaded only after the schema loaded; the path is the argument right
            // after "-templates".
            if (ok && options.Contains("-templates"))
            {
                XmlDocument templates = new XmlDocument();
                templates.Load(options[options.IndexOf("-templates") + 1]);
                ok = compiler.LoadTemplates(templates);
            }

            // The object filter is applied whether or not loading succeeded; its name is the
            // argument after "-object".
            if (options.Contains("-object"))
            {
                compiler.SetObjectNameFilter(options[options.IndexOf("-object") + 1]);
            }

            // Nothing is written when the schema or templates failed to load.
            if (ok)
            {
                using (MemoryStream binary = new MemoryStream())
                {
                    ok = compiler.CompileObjects(objectsPath, new BinaryWriter(binary));
                    // The binary is written whatever CompileObjects returns; ok carries that
                    // result on to the exit code.
                    File.WriteAllBytes(outPath, binary.ToArray());
                }

                // The header holds the schema's include lines first, then enum definitions,
                // external composite fields and helper functions, in that order.
                using (StreamWriter header = new StreamWriter(headerPath))
                {
                    foreach (string include in compiler.GetSchemaManager().GetIncludePaths())
                    {
                        header.WriteLine("#include \"" + include + "\"");
                    }

                    compiler.GetSchemaManager().OutputEnumDefs(header);
                    compiler.GetSchemaManager().OutputExtCompositeFields(header);
                    compiler.GetSchemaManager().OutputHelperFunctions(header);
                }
            }

            Console.WriteLine("Objects compiled {0}, errors {1}, warnings {2}, exceptions {3}", errors.GetNumObjects(), errors.GetNumErrors(), errors.GetNumWarnings(), errors.GetNumExceptions());
            // The objects file is parsed again here so each named object can be looked up by name.
            foreach (XmlNode node in LoadObjects(objectsPath))
            {
                string name = node.Attributes["name"].Value;
                // FindObjectOffset returns -1 for a name with no compiled object, so such names
                // are left out of the listing.
                if (compiler.FindObjectOffset(name) != -1)
                {
                    Console.WriteLine("{0}: offset {1}, size {2}", name, compiler.FindObjectOffset(name), compiler.FindObjectSize(name));
                }
            }

            return ok ? 0 : 1;
        }

        private static IEnumerable<XmlNode> LoadObjects(string path)
        {
            XmlDocument doc = new XmlDocument();
            // A file that cannot be read or parsed gives an empty sequence, so the listing prints
            // nothing; other exceptions still propagate.
            try
            {
                doc.Load(path);
            }
            catch (Exception e) when (e is XmlException || e is IOException)
            {
                return new XmlNode[0];
            }

            // Only element children of the root that carry a name attribute are returned, which
            // lets the caller read that attribute without a null check.
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Attributes["name"] != null).Cast<XmlNode>();
        }

        private static void Resample(string wavePath, string wavePropertiesPath, string settingsPath, string platform, string outPath)
        {
            WaveFile wave = new WaveFile(wavePath);
            XDocument propertiesXml = XDocument.Load(wavePropertiesPath);
            // WaveProperties adds missing SourceAsset and BuiltAsset children to this document's
            // root, so the file saved below includes any values the resampler filled in.
            WaveProperties properties = new WaveProperties(propertiesXml.Root);
            MResampler resampler = new MResampler { WaveFile = wave, WaveProperties = properties, ProjectSettingsPath = settingsPath, Platform = platform };
            resampler.Run();
            resampler.Dispose();
            wave.Save(outPath);
            // The properties are saved beside the output wave with the extension changed, so
            // out.wav gives out.xml.
            propertiesXml.Save(Path.ChangeExtension(outPath, ".xml"));

            Console.WriteLine("Source: rate {0}, size {1}, samples {2}", properties.SourceAsset.SampleRate, properties.SourceAsset.Size, properties.SourceAsset.NumberOfSamples);
            Console.WriteLine("Built: rate {0}, samples post resampling {1}", properties.BuiltAsset.SampleRate, properties.BuiltAsset.NumberOfSamplesPostResampling);
            if (wave.Sample != null)
            {
                foreach (WaveLoop loop in wave.Sample.Loops)
                {
                    // Loop bounds are inclusive: start 0 and end 4095 give a length of 4096, the
                    // value AlignLoop brings to a multiple of its alignment.
                    Console.WriteLine("Loop: start {0}, end {1}, length {2}", loop.Start, loop.End, loop.End - loop.Start + 1);
                }
            }
        }
    }

    /// <summary>
    /// A post builder whose Run prints the options that PostBuildBase read.
    /// </summary>
    public class PrintingPostBuilder : PostBuildBase
    {
        /// <summary>
        /// The base constructor reads the options from args; this class adds no parsing of its own.
        /// </summary>
        public PrintingPostBuilder(string[] args)
            : base(args)
        {
        }

        /// <summary>
        /// Run only prints the options the base read, so this command builds nothing.
        /// </summary>
        public override void Run()
        {
            Console.WriteLine("Inputs: {0}", string.Join(", ", InputFiles));
            Console.WriteLine("Outputs: {0}", string.Join(", ", OutputFiles));
            Console.WriteLine("Type filters: {0}", string.Join(", ", TypeFilters));
            Console.WriteLine("Platform: {0}", Platform);
            Console.WriteLine("Project settings: {0}", ProjectSettingsPath);
            Console.WriteLine("XSL: {0}", XSLFile);
        }
    }
}
