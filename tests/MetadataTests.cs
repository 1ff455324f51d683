/*
 * Compiles audio metadata: CObjectCompiler loads XML type definitions into its CSchemaManager,
 * then turns an objects XML document into a binary stream that the tests compare as lower-case
 * hex, in little- or big-endian order. Header declarations, templates and error reporting through
 * the CErrorManager events are checked too. Small inline schemas pin down single layout rules:
 * skipped defaults in compressed types, alignment padding, repeating composites, enum numbering,
 * three-byte name offsets and shared strings. Load makes a new CErrorManager first and the tests
 * read counts back through GetErrorManager, so counts start from zero at each Load.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using rage;
    using Xunit;

    public class MetadataTests
    {
        /// <summary>
        /// The example schema, objects and templates live in examples/metadata under the root that
        /// VisemeBuilderTests gives.
        /// </summary>
        private static readonly string Examples = Path.Combine(VisemeBuilderTests.Root, "examples", "metadata");

        /// <summary>
        /// Expected little-endian bytes for the example objects.xml, as Compile renders them: two
        /// lower-case hex digits a byte, no separators.
        /// </summary>
        private const string ExampleLittleEndian =
            "07000000990000000100000000010000000100000005000000d4fe0b000000000100000002ffffffff0000803f000000400000404001050000000000000000000000000000000200000001000000010000000000000000000000000000000000020d00000053544f524d00000000003f0000000000000000000000000100000003000000ffffffff00ffffffff0000000201000000000000320200002d00000064030000000000000008000000100000005241494e5f30310057454154484552005448554e4445525f303100130000005261696e005468756e6465720053746f726d00040000001d000000470000008c000000940000000400000014000000180000003e00000042000000";

        /// <summary>
        /// The same objects compiled big-endian.
        /// </summary>
        private const string ExampleBigEndian =
            "00000007000000990100000000000000010000000100000005fed40b000000000000000102ffffffff3f800000400000004040000001000000050000000000000000000000000000000200000001010000000000000000000000000000000000020000000d53544f524d00003f0000000000000000000000000000000001000000000003ffffffff00ffffffff0000000201000000000000320200000000002d64000000030000000000000008000000105241494e5f30310057454154484552005448554e4445525f303100000000135261696e005468756e6465720053746f726d00000000040000001d000000470000008c000000940000000400000014000000180000003e00000042";

        /// <summary>
        /// A schema starting with '&lt;' is taken as inline XML and written to a temp file;
        /// anything else is a path. The "aud" passed here is what getClassPrefix reports
        /// afterwards.
        /// </summary>
        private static CObjectCompiler Load(string schema, bool bigEndian = false, bool use3ByteNameTableOffset = false)
        {
            // The new manager is not kept here; the tests count on it becoming the instance
            // GetErrorManager returns.
            new CErrorManager(false);
            CObjectCompiler compiler = new CObjectCompiler(bigEndian, null, null, use3ByteNameTableOffset);
            compiler.LoadTypeDefinitions(schema.StartsWith("<") ? WriteTemp(schema) : schema, "aud", "audio/");
            return compiler;
        }

        private static string Compile(CObjectCompiler compiler, string objectsXml, out bool ok)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(objectsXml);
            MemoryStream stream = new MemoryStream();
            ok = compiler.CompileObjects(doc, new BinaryWriter(stream));
            // BitConverter gives dash-separated upper-case pairs; dropping the dashes and lowering
            // the case matches the expected constants.
            return BitConverter.ToString(stream.ToArray()).Replace("-", string.Empty).ToLower();
        }

        /// <summary>
        /// For inline schemas that must compile cleanly; the success flag is asserted before the
        /// bytes are returned.
        /// </summary>
        private static string Compile(string schema, string objectsXml)
        {
            bool ok;
            string hex = Compile(Load(schema), objectsXml, out ok);
            Assert.True(ok);
            return hex;
        }

        [Fact]
        public void TypeDefinitionsAreLoaded()
        {
            CObjectCompiler compiler = Load(Path.Combine(Examples, "schema.xml"));
            Assert.Equal(0, CErrorManager.GetErrorManager().GetNumErrors());
            CSchemaManager schema = compiler.GetSchemaManager();
            Assert.Equal(7, compiler.GetSchemaVersion());
            Assert.Equal(new object[] { "audio/soundtypes.h" }, schema.GetIncludePaths().ToArray());
            Assert.Equal(1, schema.GetObjectDefinition("SimpleSound").getClassID());
            Assert.Equal(2, schema.GetObjectDefinition("Playlist").getClassID());
            Assert.Equal("Sound", schema.GetObjectDefinition("SimpleSound").getBaseClass().getName());
            Assert.Equal("aud", schema.GetObjectDefinition("Playlist").getClassPrefix());
            Assert.False(schema.GetObjectDefinition("Playlist").GetIsPacked());
            Assert.True(schema.GetObjectDefinition("Sound").getIsCompressed());
            Assert.Equal(8u, schema.GetObjectDefinition("Playlist").GetLargestAlignment());
            Assert.True(compiler.ReLoadTypeDefinitions());
            Assert.Equal(7, compiler.GetSchemaVersion());
            Assert.Equal(2, compiler.GetSchemaManager().GetObjectDefinition("Playlist").getClassID());
        }

        [Fact]
        public void ObjectsCompileByteForByte()
        {
            string objects = File.ReadAllText(Path.Combine(Examples, "objects.xml"));
            bool ok;
            Assert.Equal(ExampleLittleEndian, Compile(Load(Path.Combine(Examples, "schema.xml")), objects, out ok));
            Assert.True(ok);
            // Three objects are counted for the example file; the big-endian compile below makes
            // its own manager through Load, so the count has to be read before it.
            Assert.Equal(3, CErrorManager.GetErrorManager().GetNumObjects());
            Assert.Equal(ExampleBigEndian, Compile(Load(Path.Combine(Examples, "schema.xml"), true), objects, out ok));

            CObjectCompiler filtered = Load(Path.Combine(Examples, "schema.xml"));
            // With a name filter only Thunder is written, so it sits at offset 0 with 42 bytes,
            // and an object left out, such as Rain, gives -1.
            filtered.SetObjectNameFilter("Thunder");
            Compile(filtered, objects, out ok);
            Assert.Equal(0, filtered.FindObjectOffset("Thunder"));
            Assert.Equal(42, filtered.FindObjectSize("Thunder"));
            Assert.Equal(-1, filtered.FindObjectOffset("Rain"));
        }

        [Fact]
        public void DeclarationsHoldEnumsStructsAndHelpers()
        {
            CSchemaManager schema = Load(Path.Combine(Examples, "schema.xml")).GetSchemaManager();
            StringWriter header = new StringWriter();
            schema.OutputEnumDefs(header);
            schema.OutputExtCompositeFields(header);
            schema.OutputHelperFunctions(header);
            string text = header.ToString().Replace("\r", string.Empty);

            Assert.Contains("enum Category\n{\n\tCAT_MUSIC = 10, // music\n\tCAT_SPEECH = 11, // dialogue\n};", text);
            Assert.Contains("\tFLAG_3D = 4, // positioned in the world\n", text);
            Assert.Contains("struct Vector3\n{\n\trage::f32 x;\n\trage::f32 y;\n\trage::f32 z;\n};", text);
            Assert.DoesNotContain("Matrix", text);
            Assert.Contains("const char *SoundFlags_ToString(const SoundFlags value)", text);
            Assert.Contains("\t\tcase FLAG_STREAM: return \"FLAG_STREAM\";", text);
        }

        [Fact]
        public void NestedDeclarationsShowCountsArraysAndAllocatedSpace()
        {
            CSchemaManager schema = Load("<TypeDefinitions version='0'><Composite name='Bank'><Field name='Name' type='char' length='8'/><Field name='Skip' type='u8' ignore='yes'/>"
                + "<CompositeField name='Wave' maxOccurs='3' numType='u16'><Field name='Hash' type='u32'/></CompositeField><AllocatedSpaceField name='Slots' max='5' initialValue='0'/></Composite></TypeDefinitions>").GetSchemaManager();
            StringWriter header = new StringWriter();
            schema.OutputExtCompositeFields(header);

            // ignore='yes' keeps Skip out of the struct; the composite gets a u16 count, from
            // numType, before a nested struct array sized by maxOccurs, and the allocated space
            // field gets a u8 count and a u8 array of max entries.
            Assert.Equal("struct Bank\n{\n\tchar Name[8];\n\trage::u16 numWave;\n\tstruct tWave\n\t{\n\t\trage::u32 Hash;\n\t} Wave[3];\n\trage::u8 numSlots;\n\trage::u8 Slots[5];\n};\n\n", header.ToString().Replace("\r", string.Empty));
        }

        [Fact]
        public void TemplatesAreLoaded()
        {
            CObjectCompiler compiler = Load(Path.Combine(Examples, "schema.xml"));
            XmlDocument templates = new XmlDocument();
            templates.Load(Path.Combine(Examples, "templates.xml"));
            Assert.True(compiler.LoadTemplates(templates));

            // Errors accumulate on the manager made by Load, so the count below covers both
            // LoadTemplates calls.
            templates.LoadXml("<Templates><Template name='WeatherLoop'/><Template name='Odd'><Nope name='x'/></Template></Templates>");
            Assert.False(compiler.LoadTemplates(templates));
            Assert.Equal(2, CErrorManager.GetErrorManager().GetNumErrors());
        }

        [Fact]
        public void ErrorsAndWarningsAreReportedWithTheirContext()
        {
            CObjectCompiler compiler = Load(Path.Combine(Examples, "schema.xml"));
            List<string> messages = new List<string>();
            CErrorManager errors = CErrorManager.GetErrorManager();
            // Handlers receive the message and a context naming the object and, where known, the
            // field; the exception handler here records only the context.
            errors.OnErrorMessage += (message, context) => messages.Add("error " + message + " | " + context);
            errors.OnWarningMessage += (message, context) => messages.Add("warning " + message + " | " + context);
            errors.OnExceptionMessage += (message, context) => messages.Add("exception | " + context);
            bool ok;
            // The compile carries on past each bad object, so one run reports an unknown element,
            // an unparsable value, too many Entry items and the Warning and Error elements inside
            // B.
            Compile(compiler, "<Objects><Nope name='X'/><SimpleSound name='A'><Volume>loud</Volume></SimpleSound>"
                + "<Playlist name='P'><Entry/><Entry/><Entry/><Entry/><Entry/></Playlist><SimpleSound name='B'><Warning>check</Warning><Error>bad</Error></SimpleSound><SimpleSound name='B'/></Objects>", out ok);

            Assert.False(ok);
            Assert.Equal(new[]
            {
                "error Couldn't find object definition: Nope | object X",
                "error Could not parse \"loud\" as rage::s16 | object A, field Volume",
                "error 5 occurrences of Entry, more than maxOccurs 4 | object P",
                "warning check | object B",
                "error bad | object B",
                "exception | object B",
            }, messages);
            // The exception is counted apart from the errors: the six messages split into 4
            // errors, 1 warning and 1 exception.
            Assert.Equal(4, errors.GetNumErrors());
            Assert.Equal(1, errors.GetNumWarnings());
            Assert.Equal(1, errors.GetNumObjects());

            // This overload takes a file path; a file that is not well-formed XML makes it return
            // false and adds a second exception rather than throwing.
            Assert.False(compiler.CompileObjects(WriteTemp("<x"), new BinaryWriter(new MemoryStream())));
            Assert.Equal(2, errors.GetNumExceptions());
        }

        /// <summary>
        /// Each case must give exactly one error: a base type defined after the type inheriting
        /// from it, an unknown field type, a field without a type, and an enum and a type sharing
        /// one name.
        /// </summary>
        [Theory]
        [InlineData("<TypeDefinition name='D' inheritsFrom='B'/><TypeDefinition name='B'/>", "Couldn't find object definition: B")]
        [InlineData("<TypeDefinition name='T'><Field name='f' type='u9'/></TypeDefinition>", "Unknown type u9")]
        [InlineData("<TypeDefinition name='T'><Field name='f'/></TypeDefinition>", "Missing type from field definition")]
        [InlineData("<Enum name='T'/><TypeDefinition name='T'/>", "Repeated name T")]
        public void BadTypeDefinitionsAreReported(string definitions, string message)
        {
            // The handler asserts inside the callback, so a different message fails the test at
            // the moment it is raised.
            new CErrorManager(false).OnErrorMessage += (m, c) => Assert.Equal(message, m);
            Assert.False(new CObjectCompiler(false, null, null, false).GetSchemaManager().LoadObjectDefinitions(WriteTemp("<TypeDefinitions version='0'>" + definitions + "</TypeDefinitions>"), "", ""));
            Assert.Equal(1, CErrorManager.GetErrorManager().GetNumErrors());
        }

        /// <summary>
        /// Returns the path of a new temp file holding the text; used for inline schemas and for
        /// the malformed objects file.
        /// </summary>
        private static string WriteTemp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CompressionSkipsDefaultsAndMarksTheRestInTheMask()
        {
            string schema = "<TypeDefinitions version='0'><TypeDefinition name='T' compress='yes'><Field name='a' type='u8' default='1'/><Field name='b' type='u16' default='2'/><Field name='c' type='u8' default='3'/></TypeDefinition></TypeDefinitions>";
            // Mask 06 sets bits 1 and 2: b (5) and c (7) differ from their defaults and follow the
            // mask as 0500 and 07, while a equals its default 1 and is left out with its bit
            // clear.
            Assert.StartsWith("00000000" + "0c000000" + "00" + "00000000" + "06000000" + "0500" + "07" + "00000000", Compile(schema, "<O><T name='x'><a>1</a><b>5</b><c>7</c></T></O>"));
        }

        [Fact]
        public void UnpackedFieldsArePaddedToTheirAlignment()
        {
            string schema = "<TypeDefinitions version='0' packed='no'><TypeDefinition name='T'><Field name='a' type='u8'/><Field name='b' type='u32' align='8'/><Field name='c' type='u16'/></TypeDefinition></TypeDefinitions>";
            string data = Compile(schema, "<O><T name='x'><a>1</a><b>2</b><c>3</c></T><T name='y'/></O>");
            // The first object's a lands at byte 13 of the output, so two zero bytes move b to 16,
            // a multiple of its align of 8, and two more follow c to reach 24.
            Assert.Equal("00000000" + "1e000000" + "00" + "00000000" + "01" + "0000" + "02000000" + "0300" + "0000" + "00" + "02000000" + "00" + "0000" + "00000000" + "0000", data.Substring(0, 76));
        }

        [Fact]
        public void RepeatingCompositesGoToTheEndWithTheirCountAndFlags()
        {
            string schema = "<TypeDefinitions version='0'><TypeDefinition name='T'><CompositeField name='e' maxOccurs='3' numType='u16' flagWidth='16'><Field name='on' type='tristate'/><Field name='off' type='tristate' default='no'/><Field name='v' type='u8' default='9'/></CompositeField><Field name='after' type='u8'/></TypeDefinition></TypeDefinitions>";
            string data = Compile(schema, "<O><T name='x'><e><on>yes</on><v>4</v></e><e><off>yes</off></e><after>7</after></T></O>");
            // after (07) comes first though it is declared last, since the repeating composite is
            // moved to the end; then come the u16 count 2 and each entry's 16-bit flag word before
            // its v, the second entry's v taking its default 9.
            Assert.Equal("00000000" + "0e000000" + "00" + "00000000" + "07" + "0200" + "0100" + "04" + "0600" + "09", data.Substring(0, 44));

            // With fixedSize all maxOccurs slots are written: count 1, then three entries, the two
            // unused ones holding the default v of 9.
            Assert.StartsWith("00000000" + "10000000" + "00" + "00000000" + "0100" + "0200" + "01" + "0200" + "09" + "0200" + "09" + "00000000", Compile(schema.Replace("maxOccurs='3'", "maxOccurs='3' fixedSize='yes'").Replace("<Field name='after' type='u8'/>", string.Empty), "<O><T name='x'><e><v>1</v></e></T></O>"));
        }

        [Fact]
        public void EnumValuesCountFromTheInitialValueAndBitsetsShift()
        {
            string schema = "<TypeDefinitions version='0'><Enum name='E' initialValue='5'><Value name='A'/><Value name='B'/></Enum><Enum name='F' bitset='yes'><Value name='X'/><Value name='Y'/><Value name='Z'/></Enum>"
                + "<TypeDefinition name='T'><Field name='e' type='enum' enum='E' default='A'/><Field name='f' type='enum' enum='F' default='X'/></TypeDefinition></TypeDefinitions>";
            // E counts from 5, so B is 6; the bitset F gives X, Y and Z the values 1, 2 and 4, so
            // Z is 04; object y takes the defaults A (05) and X (01).
            Assert.StartsWith("00000000" + "0e000000" + "00" + "00000000" + "06" + "04" + "00" + "02000000" + "05" + "01" + "00000000", Compile(schema, "<O><T name='x'><e>B</e><f>Z</f></T><T name='y'/></O>"));

            // Without a default, a left-out enum writes 0 as a left-out number does
            Assert.StartsWith("00000000" + "07000000" + "00" + "00000000" + "00" + "01", Compile(schema.Replace(" default='A'", string.Empty), "<O><T name='y'/></O>"));
        }

        [Fact]
        public void NameTableOffsetsTakeThreeBytesWhenAsked()
        {
            string schema = "<TypeDefinitions version='0'><TypeDefinition name='T'><Field name='v' type='u8'/></TypeDefinition></TypeDefinitions>";
            bool ok;
            // The name offsets shrink to three bytes: ab with its terminator fills offsets 0 to 2,
            // so c's offset is 3, written 030000 here and 000003 big-endian.
            Assert.StartsWith("00000000" + "0a000000" + "00" + "000000" + "01" + "00" + "030000" + "02", Compile(Load(schema, false, true), "<O><T name='ab'><v>1</v></T><T name='c'><v>2</v></T></O>", out ok));
            Assert.StartsWith("00000000" + "0000000a" + "00" + "000000" + "01" + "00" + "000003" + "02", Compile(Load(schema, true, true), "<O><T name='ab'><v>1</v></T><T name='c'><v>2</v></T></O>", out ok));
        }

        [Fact]
        public void EqualStringsShareOneTableEntryAndReferencesResolveBackwards()
        {
            string schema = "<TypeDefinitions version='0'><TypeDefinition name='T'><Field name='s' type='string'/><Field name='r' type='u32' units='ObjectRef'/></TypeDefinition></TypeDefinitions>";
            string data = Compile(schema, "<O><T name='a'><s>hi</s><r>b</r></T><T name='b'><s>hi</s><r>a</r></T></O>");
            // Both objects point at string entry 0, as the table holds hi once; a refers forward
            // to b and is written as ffffffff, while b refers back to a and gets a's offset 0.
            Assert.Equal("00000000" + "1a000000" + "0000000000" + "00000000" + "ffffffff" + "0002000000" + "00000000" + "00000000"
                + "01000000" + "00000000" + "686900" + "04000000" + "610062" + "00" + "02000000" + "09000000" + "16000000" + "02000000" + "05000000" + "12000000", data);
            Assert.Equal(1, CErrorManager.GetErrorManager().GetNumWarnings());
            // A left-out string with an empty default still gets a table entry, holding just its
            // terminator.
            Assert.EndsWith("01000000" + "00000000" + "00" + "02000000" + "6100" + "01000000" + "09000000" + "01000000" + "05000000", Compile(schema.Replace("type='string'", "type='string' default=''"), "<O><T name='a'/></O>"));
        }
    }
}
