using System;
using System.IO;
using System.Xml;

namespace rage
{
	public partial class CAllocatedSpaceFieldDef
	{
		public override bool OutputStructure( System.IO.TextWriter output, int tabLevel )
		{
			if( ShouldBeIgnored() )
				return true;

			output.WriteLine( Tabs( tabLevel ) + "rage::u8 num" + m_strName + ";" );
			output.WriteLine( Tabs( tabLevel ) + "rage::u8 " + m_strName + "[" + m_maxSize + "];" );
			return true;
		}

		/// <summary>
		/// Space for max elements to be filled at run time: an element count of 0, then max bytes
		/// of the initial value.
		/// </summary>
		public override bool Serialise( XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler compiler )
		{
			byte initialValue;
			if( false == Byte.TryParse( m_initialValue, out initialValue ) )
			{
				CErrorManager.GetErrorManager().HandleError( "Could not parse initialValue \"" + m_initialValue + "\" as u8" );
				return false;
			}

			output.Write( (byte)0 );
			for( int index = 0; index < m_maxSize; ++index )
			{
				output.Write( initialValue );
			}
			return true;
		}
	}
}
