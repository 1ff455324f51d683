/*
 * Abstract base for schema field definitions, holding a field's name, numeric type code, units,
 * default value text and control flags. It declares the hooks each concrete field fills in for
 * emitting structure text, serialising an XML value to binary and reporting alignment. Object
 * definitions call BeginCompilation, Serialise and FinishCompilation on their fields in field
 * order, and a false return from any of them stops that compilation. Static helpers map type codes
 * to sizes and alignments and pad a binary writer up to a boundary.
 */
using System;
using System.IO;
using System.Xml;


namespace rage {
	public abstract partial class CFieldDef {

		/// <summary>
		/// Type codes held in m_type; getTypeString and the static size and alignment helpers
		/// switch on them.
		/// </summary>
		public const int	FT_S8			= 0;
		public const int	FT_U8			= 1;
		public const int	FT_S16			= 2;
		public const int	FT_U16			= 3;
		public const int	FT_S32			= 4;
		public const int	FT_U32			= 5;
		public const int	FT_S64			= 6;
		public const int	FT_U64			= 7;
		public const int	FT_FLOAT		= 8;
		public const int	FT_STRING		= 9;
		public const int	FT_CHAR			= 10;
		public const int	FT_TRISTATE		= 11;
		public const int	FT_COMPOSITE	= 12;
		public const int	FT_POINTER		= 14;
		public const int	FT_ENUM			= 15;
		public const int	FT_COMPLEX		= 17;

		/// <summary>
		/// PT_OBJECT is tested against m_units, not m_type, in ShouldResolveObjectReference.
		/// </summary>
		public const int	PT_OBJECT		= 7;
		public const int	U_NONE			= 11;

		public const UInt32	FT_DEFAULT_ALIGNMENT	= 4;

		/// <summary>
		/// Defaults are type FT_COMPLEX, units U_NONE, alignment 1 and every flag false, until a
		/// subclass or parser sets them.
		/// </summary>
		public CFieldDef()
		{
			m_strName	= null;
			m_type		= FT_COMPLEX;
			m_units		= U_NONE;
			m_Ignore	= false;
			m_OverrideParent = false;
			m_AllowOverrideControl = false;
			m_Alignment = 1;
		}

		// PROTECTED

		protected string	m_EnumName;
		protected string	m_CustomName;
		protected string	m_strName;
		protected string	m_strDefault;
		protected bool		m_Ignore;
		protected bool		m_OverrideParent;
		protected bool		m_AllowOverrideControl;

		protected int		m_type;
		protected int		m_units;
		protected UInt32	m_Alignment;

		public abstract bool OutputStructure( TextWriter output, int tabLevel );

		public virtual bool OutputExternalStructure( TextWriter f )
		{
			return true;
		}

		public virtual bool OutputHelperFunctions( TextWriter f )
		{
			return true;
		}

		/// <summary>
		/// The default hooks do nothing and succeed. An override returning false aborts the owning
		/// object's compilation.
		/// </summary>
		public virtual bool BeginCompilation( XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler compiler )
		{
			return true;
		}
		
		public virtual bool FinishCompilation( XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler compiler )
		{
			return true;
		}


		/// <summary>
		/// Resolves the type name to a code first, then uses the code's size.
		/// </summary>
		public static UInt32 GetFieldSize( string str )
		{
			int type = GetFieldType( str );

			return GetFieldSize( type );
		}
		
		public static UInt32 AlignOutputToField( BinaryWriter output, int type )
		{
			return AlignOutputToField( output, GetAlignment( type ) );
		}

		public static UInt32 AlignOutputToField( BinaryWriter output, UInt32 alignBytes )
		{
			if( alignBytes > 1 )
			{
				// Work out how much space to pad
				UInt32 currentPos	= (UInt32)output.BaseStream.Position;
				// Padding is measured from stream position 8, not 0. Example: at position 13 with
				// 4-byte alignment, (13 - 8) % 4 = 1, so 3 zero bytes are written and 16 is
				// returned. An alignment of 0 or 1 writes nothing and returns the current
				// position.
				UInt32 modulus		= ( currentPos - 8 ) % alignBytes;

				// Item is already on align boundary, quit.
				if( modulus > 0 )
				{
					// Pad it out
					UInt32 paddingAmount = alignBytes - modulus;

					for( UInt32 count = 0; count < paddingAmount; ++count )
					{
						output.Write( (byte)0 );
					}
				}
			}

			// Calc the new current pos
			UInt32 newOffset = (UInt32)output.BaseStream.Position;

			return newOffset;
		}

		public abstract UInt32 GetAlignment();

		public abstract bool Serialise( XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler compiler );
		
		public string getName()
		{
			return m_strName;
		}

		/// <summary>
		/// Codes not listed fall through to "void*", including tristate, composite, complex and
		/// anything out of range. Pointers are emitted as rage::u32 and enums as rage::s8.
		/// </summary>
		public string getTypeString( int type )
		{
			switch ( type )
			{
				case FT_S8:			{ return "rage::s8";		break; }
				case FT_U8:			{ return "rage::u8";		break; }
				case FT_S16:		{ return "rage::s16";		break; }
				case FT_U16:		{ return "rage::u16";		break; }
				case FT_S32:		{ return "rage::s32";		break; }
				case FT_U32:		{ return "rage::u32";		break; }
				case FT_S64:		{ return "rage::s64";		break; }
				case FT_U64:		{ return "rage::u64";		break; }
				case FT_FLOAT:		{ return "rage::f32";		break; }
				case FT_STRING:		{ return "char*";			break; }
				case FT_CHAR:		{ return "char";			break; }
				case FT_POINTER:	{ return "rage::u32";		break; }
				case FT_ENUM:		{ return "rage::s8";		break; }
			}

			return "void*";
		}

		public int getType()
		{
			return m_type;
		}
		
		public int GetUnits()
		{
			return m_units;
		}
				
		public abstract bool IsDefaultValue( XmlNode node );

		public virtual string getDefaultValue()
		{
			return m_strDefault;
		}

		public void setDefaultValue( string defaultValue )
		{
			m_strDefault = defaultValue;
		}

		public bool ShouldBeIgnored()
		{
			return m_Ignore;
		}

		public bool ShouldOverrideParent()
		{
			return m_OverrideParent;
		}

		public bool ShouldAllowOverrideControl()
		{
			return m_AllowOverrideControl;
		}
		
		public bool ShouldResolveObjectReference()
		{
			bool isRef;
			// True only for fields with object units whose type is not a pointer.
			if( ( PT_OBJECT == m_units ) && ( FT_POINTER != m_type ) )
				isRef = true;
			else
				isRef = false;
			
			return isRef;
		}

		public virtual bool ShouldBeAtEndOfStruct()
		{
			return false;
		}

		/// <summary>
		/// Char fields block default-constructor generation. Subclasses may refuse more widely, as
		/// CAllocatedSpaceFieldDef does.
		/// </summary>
		public virtual bool CanGenerateDefaultConstructor()
		{
			bool valid = true;
			if( FT_CHAR == m_type )
				valid = false;
			return valid;
		}
	}
}
