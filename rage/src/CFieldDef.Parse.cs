using System;
using System.IO;
using System.Xml;

namespace rage {
	public abstract partial class CFieldDef {

		/// <summary>
		/// The type code of a type name, or -1 for a name that is no scalar type.
		/// </summary>
		public static int GetFieldType( string str )
		{
			switch( str )
			{
				case "s8":			return FT_S8;
				case "u8":			return FT_U8;
				case "s16":			return FT_S16;
				case "u16":			return FT_U16;
				case "s32":			return FT_S32;
				case "u32":			return FT_U32;
				case "s64":			return FT_S64;
				case "u64":			return FT_U64;
				case "f32":			return FT_FLOAT;
				case "string":		return FT_STRING;
				case "char":		return FT_CHAR;
				case "tristate":	return FT_TRISTATE;
				case "pointer":		return FT_POINTER;
				case "enum":		return FT_ENUM;
			}
			return -1;
		}

		/// <summary>
		/// Bytes one value of the type takes in the binary; a char field takes this once per
		/// character, a tristate takes two bits of a flag word and so no bytes of its own.
		/// </summary>
		public static UInt32 GetFieldSize( int type )
		{
			switch( type )
			{
				case FT_S8:
				case FT_U8:
				case FT_CHAR:
				case FT_ENUM:		return 1;
				case FT_S16:
				case FT_U16:		return 2;
				case FT_S32:
				case FT_U32:
				case FT_FLOAT:
				case FT_STRING:
				case FT_POINTER:	return 4;
				case FT_S64:
				case FT_U64:		return 8;
			}
			return 0;
		}

		public static UInt32 GetAlignment( int type )
		{
			UInt32 size = GetFieldSize( type );
			return ( size > 0 ) ? size : 1;
		}

		/// <summary>
		/// The field's text, or its default when the text is absent or empty: yes or true, no or
		/// false, anything else unspecified.
		/// </summary>
		public TristateValue GetTristateValue( XmlNode node )
		{
			string text = ( null == node || 0 == node.InnerText.Length ) ? m_strDefault : node.InnerText;
			switch( null == text ? null : text.ToLower() )
			{
				case "yes":
				case "true":	return TristateValue.TRISTATE_VALUE_TRUE;
				case "no":
				case "false":	return TristateValue.TRISTATE_VALUE_FALSE;
			}
			return TristateValue.TRISTATE_VALUE_UNSPECIFIED;
		}

		/// <summary>
		/// Parses a Field, CompositeField or AllocatedSpaceField definition; a field whose type
		/// names an external composite becomes a composite field with its fields. Errors are
		/// reported in the field's context and give null.
		/// </summary>
		public static CFieldDef ParseFieldDef( XmlNode node, CSchemaManager schemaManager )
		{
			CErrorManager errMgr = CErrorManager.GetErrorManager();
			if( null == node.Attributes[ "name" ] )
			{
				errMgr.HandleError( "Missing name from " + node.Name + " definition" );
				return null;
			}

			errMgr.PushContext( ContextType.CONTEXT_TYPE_FIELD, node.Attributes[ "name" ].Value );
			CFieldDef result = null;
			if( node.Name == "AllocatedSpaceField" )
			{
				result = CAllocatedSpaceFieldDef.ParseAllocatedSpaceFieldDef( node );
			}
			else if( node.Name == "CompositeField" )
			{
				result = CCompositeFieldDef.ParseCompositeFieldDef( node, schemaManager );
			}
			else if( node.Name != "Field" )
			{
				errMgr.HandleError( "Unknown field definition " + node.Name );
			}
			else if( null == node.Attributes[ "type" ] )
			{
				errMgr.HandleError( "Missing type from field definition" );
			}
			else
			{
				string typeName = node.Attributes[ "type" ].Value;
				int type = GetFieldType( typeName );
				CCompositeFieldDef composite = ( null == schemaManager ) ? null : schemaManager.FindExtComposite( typeName );
				if( -1 != type )
					result = CSimpleFieldDef.ParseSimpleFieldDef( node, type );
				else if( null != composite )
					result = composite.CloneAs( node.Attributes[ "name" ].Value );
				else
					errMgr.HandleError( "Unknown type " + typeName );
			}

			if( null != result && false == result.ParseCommonAttributes( node, schemaManager ) )
				result = null;

			errMgr.PopContext();
			return result;
		}

		private bool ParseCommonAttributes( XmlNode node, CSchemaManager schemaManager )
		{
			m_strName = node.Attributes[ "name" ].Value;
			if( null != node.Attributes[ "default" ] )
				m_strDefault = node.Attributes[ "default" ].Value;
			if( null != node.Attributes[ "units" ] )
				m_units = ( "ObjectRef" == node.Attributes[ "units" ].Value ) ? PT_OBJECT : Int32.Parse( node.Attributes[ "units" ].Value );
			if( null != node.Attributes[ "align" ] )
				m_Alignment = UInt32.Parse( node.Attributes[ "align" ].Value );
			m_Ignore = ( null != node.Attributes[ "ignore" ] ) && ( "yes" == node.Attributes[ "ignore" ].Value );
			m_AllowOverrideControl = ( null != node.Attributes[ "allowOverrideControl" ] ) && ( "yes" == node.Attributes[ "allowOverrideControl" ].Value );

			if( FT_ENUM == m_type )
			{
				if( null == node.Attributes[ "enum" ] )
				{
					CErrorManager.GetErrorManager().HandleError( "Missing enum from enum field definition" );
					return false;
				}
				m_EnumName = node.Attributes[ "enum" ].Value;
				if( null == schemaManager || null == schemaManager.FindEnum( m_EnumName ) )
				{
					CErrorManager.GetErrorManager().HandleError( "Unknown enum " + m_EnumName );
					return false;
				}
			}
			return true;
		}

		protected static string Tabs( int tabLevel )
		{
			return new string( '\t', tabLevel );
		}

		/// <summary>
		/// Writes an integer of the given size, byte-swapped when the output is big-endian.
		/// </summary>
		internal static void WriteValue( BinaryWriter output, UInt64 value, UInt32 size, bool bigEndian )
		{
			for( int index = 0; index < size; ++index )
			{
				int shift = 8 * ( bigEndian ? ( (int)size - 1 - index ) : index );
				output.Write( (byte)( value >> shift ) );
			}
		}
	}
}
