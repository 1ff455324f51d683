using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace rage
{
	public partial class CObjectDef
	{
		/// <summary>
		/// Reads a TypeDefinition and its fields. The base class named by inheritsFrom must be
		/// defined before it in the schema manager; errors are reported and give null.
		/// </summary>
		public static CObjectDef ParseObjectDef( XmlNode node, CSchemaManager schemaManager, bool bDefaultPacked )
		{
			CErrorManager errMgr = CErrorManager.GetErrorManager();
			if( null == node.Attributes[ "name" ] )
			{
				errMgr.HandleError( "Missing name from type definition" );
				return null;
			}

			CObjectDef result = new CObjectDef();
			result.m_name		= node.Attributes[ "name" ].Value;
			result.m_IsPacked	= ( null == node.Attributes[ "packed" ] ) ? bDefaultPacked : ( "yes" == node.Attributes[ "packed" ].Value );
			result.m_IsAbstract	= ( null != node.Attributes[ "abstract" ] ) && ( "yes" == node.Attributes[ "abstract" ].Value );
			result.m_IsCompressed = ( null != node.Attributes[ "compress" ] ) && ( "yes" == node.Attributes[ "compress" ].Value );
			result.m_Alignment	= ( null == node.Attributes[ "align" ] ) ? 1 : UInt32.Parse( node.Attributes[ "align" ].Value );
			result.m_fields		= new ArrayList();
			result.m_attributes	= new Hashtable();
			result.m_Validators	= new ArrayList();

			if( null != node.Attributes[ "inheritsFrom" ] )
			{
				// GetObjectDefinition reports a base class that is not defined (yet).
				result.m_BaseClass = ( null == schemaManager ) ? null : schemaManager.GetObjectDefinition( node.Attributes[ "inheritsFrom" ].Value );
				if( null == result.m_BaseClass )
				{
					if( null == schemaManager )
						errMgr.HandleError( "No schema to find base class " + node.Attributes[ "inheritsFrom" ].Value + " in" );
					return null;
				}
			}

			foreach( XmlNode child in node.ChildNodes )
			{
				if( XmlNodeType.Element != child.NodeType )
					continue;

				CFieldDef fieldDef = CFieldDef.ParseFieldDef( child, schemaManager );
				if( null == fieldDef )
					return null;
				result.m_fields.Add( fieldDef );
			}
			return result;
		}

		/// <summary>
		/// Writes one object: aligned to the largest alignment, its class id and name table offset,
		/// its tristate and override words when it has such fields, then its fields. The object is
		/// recorded with its offset and size, both counted from byte 8.
		/// </summary>
		public bool SerialiseInstance( XmlNode node, BinaryWriter output, CObjectCompiler cs )
		{
			if( m_IsAbstract )
			{
				CErrorManager.GetErrorManager().HandleError( "Cannot compile an object of abstract type " + m_name );
				return false;
			}

			CFieldDef.AlignOutputToField( output, GetLargestAlignment() );
			long start = output.BaseStream.Position;
			bool bigEndian = cs.IsOutputBigEndian();
			string name = getInstanceName( node );

			output.Write( m_classID );
			CFieldDef.WriteValue( output, cs.GetNextNameTableOffset(), cs.Use3ByteNameTableOffset() ? 3u : 4u, bigEndian );

			ArrayList overrideFlags = new ArrayList();
			ArrayList flags = new ArrayList();
			GenerateOverrideFlags( node, overrideFlags, flags );
			if( flags.Count > 0 )
			{
				UInt32 tristates = 0;
				for( int index = 0; index < flags.Count; ++index )
					tristates |= (UInt32)(TristateValue)flags[ index ] << ( 2 * index );
				output.Write( bigEndian ? CUtility.SwapUInt32( tristates ) : tristates );
			}
			if( overrideFlags.Count > 0 )
			{
				UInt32 overrides = 0;
				for( int index = 0; index < overrideFlags.Count; ++index )
				{
					if( "yes" == (string)overrideFlags[ index ] )
						overrides |= (UInt32)1 << index;
				}
				output.Write( bigEndian ? CUtility.SwapUInt32( overrides ) : overrides );
			}

			if( false == BeginCompilation( node, output, cs ) || false == Compile( node, output, cs ) || false == FinishCompilation( node, output, this, cs ) )
				return false;

			cs.RecordNewObject( name, (int)( start - 8 ), (int)( output.BaseStream.Position - start ) );
			CErrorManager.GetErrorManager().IncrementNumberOfObjectsCompiled();
			return true;
		}

		public bool OutputHelperFunctions( TextWriter output )
		{
			for( int index = 0; index < m_fields.Count; ++index )
			{
				( m_fields[ index ] as CFieldDef ).OutputHelperFunctions( output );
			}
			return true;
		}
	}
}
