/*
 * Describes a scalar schema field and turns its XML text into binary output or a C member
 * declaration. ParseSimpleFieldDef records the type and, for char arrays, a length. Serialise
 * takes the text through GetValue, which substitutes the default for absent, empty or default
 * text. It then records an object or string-table reference, writes fixed bytes for char and
 * pointer fields, or parses the text by type in TryParse and writes the resulting bits.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace rage
{
    public class CSimpleFieldDef : CFieldDef
    {
        /// <summary>
        /// Number of characters in a char field, 1 by default; the C member is sized to it and the
        /// written text is cut or zero-padded to it.
        /// </summary>
        private int m_Length;

        public CSimpleFieldDef()
            : base()
        {

        }

        public override bool IsDefaultValue(XmlNode node)
        {
	        // Text equal to the default also counts as default, so GetValue returns the default in
	        // every one of these cases.
	        return (node == null || node.InnerText == null ||
		        node.InnerText.Length == 0 ||
                node.InnerText.Equals(getDefaultValue()));
        }

        public override uint GetAlignment()
        {
            // m_Alignment can only raise the type's own alignment, never lower it.
            uint defAlignment = GetAlignment(m_type);
            return ((defAlignment > m_Alignment) ? defAlignment : m_Alignment);
        }

        public String GetValue(XmlNode node)
        {
	        // When the default itself is null the result is null, which Serialise writes as 0.
	        return (IsDefaultValue(node) ?	getDefaultValue() :	node.InnerText);
        }

        /// <summary>
        /// A scalar field of the given type; a char field holds length characters (1 when not
        /// given).
        /// </summary>
        public static CSimpleFieldDef ParseSimpleFieldDef(XmlNode node, int type)
        {
            CSimpleFieldDef result = new CSimpleFieldDef();
            result.m_type = type;
            result.m_Length = (node.Attributes["length"] != null) ? Int32.Parse(node.Attributes["length"].Value) : 1;
            return result;
        }

        public override bool OutputStructure(TextWriter output, int tabLevel)
        {
            // Tristate fields declare no member; a containing composite packs them into its Flags
            // word.
            if (ShouldBeIgnored() || m_type == FT_TRISTATE)
                return true;

            if (m_type == FT_CHAR)
                output.WriteLine(Tabs(tabLevel) + "char " + m_strName + "[" + m_Length + "];");
            else
                output.WriteLine(Tabs(tabLevel) + getTypeString(m_type) + " " + m_strName + ";");
            return true;
        }

        /// <summary>
        /// Writes the value, or the default when the text is absent or empty, aligned first in an
        /// unpacked object. Object references and strings have their position recorded. Text that
        /// does not parse is reported and gives false.
        /// </summary>
        public override bool Serialise(XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler compiler)
        {
            if (!objectDef.GetIsPacked())
                AlignOutputToField(output, GetAlignment());

            bool bigEndian = compiler.IsOutputBigEndian();
            string value = GetValue(node);

            if (ShouldResolveObjectReference())
            {
                // A reference with no value, or to an object the compiler has not placed yet, is
                // written as -1, which the uint cast turns into 0xFFFFFFFF.
                int offset = -1;
                if (!String.IsNullOrEmpty(value))
                {
                    offset = compiler.FindObjectOffset(value);
                    if (offset == -1)
                        CErrorManager.GetErrorManager().HandleWarning("Object " + value + " is not compiled before it is referenced");
                }
                // Recorded before WriteValue moves the stream on, so it is taken from where this
                // value begins.
                compiler.RecordObjectReference(output.BaseStream.Position - 8);
                WriteValue(output, (uint)offset, 4, bigEndian);
                return true;
            }

            switch (m_type)
            {
                case FT_STRING:
                    compiler.RecordStringTableReference(output.BaseStream.Position - 8);
                    WriteValue(output, (uint)compiler.AddToStringTable(value), 4, bigEndian);
                    return true;
                case FT_CHAR:
                    byte[] chars = new byte[m_Length];
                    // Encoding.ASCII turns non-ASCII characters into '?'. Example: length 4 with
                    // text abcdef writes abcd; with ab it writes a, b, 0, 0.
                    byte[] text = Encoding.ASCII.GetBytes(value ?? String.Empty);
                    Array.Copy(text, chars, Math.Min(text.Length, m_Length));
                    output.Write(chars);
                    return true;
                case FT_POINTER:
                    // Pointers write 4 zero bytes whatever the text holds.
                    WriteValue(output, 0, 4, bigEndian);
                    return true;
            }

            // An absent value without a default writes 0, whatever the type (an enum has no name for it)
            ulong bits = 0;
            // A null value skips parsing and writes 0 at the type's size.
            if (value != null && !TryParse(value, compiler, out bits))
            {
                CErrorManager.GetErrorManager().HandleError("Could not parse \"" + value + "\" as " + (m_type == FT_ENUM ? m_EnumName : getTypeString(m_type)));
                return false;
            }
            WriteValue(output, bits, GetFieldSize(m_type), bigEndian);
            return true;
        }

        private bool TryParse(string value, CObjectCompiler compiler, out ulong bits)
        {
            bool parsed = false;
            bits = 0;
            // NumberStyles.Integer accepts surrounding white space and a leading sign but no hex
            // prefix or thousands separators; InvariantCulture makes parsing the same on every
            // machine.
            NumberStyles style = NumberStyles.Integer;
            CultureInfo culture = CultureInfo.InvariantCulture;
            switch (m_type)
            {
                // Signed results are sign-extended to 64 bits, so s8 text -1 gives all ones;
                // WriteValue is then given GetFieldSize(m_type) bytes.
                case FT_S8: { sbyte v; parsed = SByte.TryParse(value, style, culture, out v); bits = (ulong)v; break; }
                case FT_U8: { byte v; parsed = Byte.TryParse(value, style, culture, out v); bits = v; break; }
                case FT_S16: { short v; parsed = Int16.TryParse(value, style, culture, out v); bits = (ulong)v; break; }
                case FT_U16: { ushort v; parsed = UInt16.TryParse(value, style, culture, out v); bits = v; break; }
                case FT_S32: { int v; parsed = Int32.TryParse(value, style, culture, out v); bits = (ulong)v; break; }
                case FT_U32: { uint v; parsed = UInt32.TryParse(value, style, culture, out v); bits = v; break; }
                case FT_S64: { long v; parsed = Int64.TryParse(value, style, culture, out v); bits = (ulong)v; break; }
                case FT_U64: { parsed = UInt64.TryParse(value, style, culture, out bits); break; }
                // The float's IEEE bit pattern is kept, so 1.0 gives 0x3F800000.
                case FT_FLOAT: { float v; parsed = Single.TryParse(value, NumberStyles.Float, culture, out v); bits = BitConverter.ToUInt32(BitConverter.GetBytes(v), 0); break; }
                // GetValue returning -1 marks an unknown name and counts as a parse failure.
                case FT_ENUM: { int v = compiler.FindEnum(m_EnumName).GetValue(value); parsed = v != -1; bits = (ulong)v; break; }
            }
            // Types not handled in the switch leave parsed false, so Serialise reports them as
            // unparsable.
            return parsed;
        }
    }
}
