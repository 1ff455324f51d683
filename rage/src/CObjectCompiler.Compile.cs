using System;
using System.IO;
using System.Xml;
using System.Text;

namespace rage
{
	public partial class CObjectCompiler
	{
		/// <summary>
		/// Writes the schema version and the size of the object data, each child element of the
		/// root as an object (only the one named by the filter, when set), then the string table,
		/// the name table and the object and string reference positions. An object that fails is
		/// reported and makes the result false; the others are still compiled.
		/// </summary>
		public bool CompileObjects( XmlDocument xmlDoc, BinaryWriter output )
		{
			CErrorManager errMgr = CErrorManager.GetErrorManager();
			bool result = true;

			WriteUInt32( output, (UInt32)GetSchemaVersion() );
			WriteUInt32( output, 0 );

			foreach( XmlNode node in xmlDoc.DocumentElement.ChildNodes )
			{
				if( XmlNodeType.Element != node.NodeType )
					continue;

				XmlAttribute nameAttribute = node.Attributes[ "name" ];
				errMgr.PushContext( ContextType.CONTEXT_TYPE_OBJECT, null == nameAttribute ? node.Name : nameAttribute.Value );
				CheckForWarningsAndErrors( node );
				if( node.Name.Equals( "Warning" ) || node.Name.Equals( "Error" ) )
				{
					errMgr.PopContext();
					continue;
				}

				if( null == m_ObjectNameToCompile || ( null != nameAttribute && m_ObjectNameToCompile.Equals( nameAttribute.Value ) ) )
				{
					if( null == nameAttribute )
					{
						errMgr.HandleError( "Missing name from object of type " + node.Name );
						result = false;
					}
					else
					{
						// A repeated object name throws from the name lookup when it is recorded
						try
						{
							if( false == CompileObject( node, output ) )
								result = false;
						}
						catch( ArgumentException exception )
						{
							errMgr.HandleException( exception );
							result = false;
						}
					}
				}
				errMgr.PopContext();
			}

			long end = output.BaseStream.Position;
			output.BaseStream.Seek( 4, SeekOrigin.Begin );
			WriteUInt32( output, (UInt32)( end - 8 ) );
			output.BaseStream.Seek( end, SeekOrigin.Begin );

			SerialiseStringTable( output );

			WriteUInt32( output, GetNextNameTableOffset() );
			foreach( CompiledObject compiledObject in m_ObjectLookup )
			{
				output.Write( Encoding.ASCII.GetBytes( compiledObject.name ) );
				output.Write( (byte)0 );
			}

			WriteUInt32( output, (UInt32)m_ObjectReferences.Count );
			foreach( long position in m_ObjectReferences )
				WriteUInt32( output, (UInt32)position );

			WriteUInt32( output, (UInt32)m_StringTableReferences.Count );
			foreach( long position in m_StringTableReferences )
				WriteUInt32( output, (UInt32)position );

			return result;
		}

		private void WriteUInt32( BinaryWriter output, UInt32 value )
		{
			output.Write( m_bBigEndian ? CUtility.SwapUInt32( value ) : value );
		}
	}
}
