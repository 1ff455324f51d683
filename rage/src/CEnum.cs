using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace rage
{
	/// <summary>
	/// The compiler representation of an enum (its a basic collection
	///  of strings and an initial value).
	/// </summary>
	public class CEnum
	{
		/// <summary>
		/// A new enum starts empty, numbered from zero, and not in bitset style.
		/// </summary>
		public CEnum()
		{
			m_NameList = new ArrayList();
			m_DescriptionList = new ArrayList();
			m_InitialValue = 0;
			m_BitsetStyle = false;
		}

        //member: m_Name
		private string m_Name;
        public string GetName()
        {
          return m_Name;
        }

        //member: m_NameList
		private ArrayList m_NameList;

        //member: m_DescriptionList
		private ArrayList m_DescriptionList;

        //member: m_InitialValue
		private int m_InitialValue;
        public int GetInitialValue()
        {
          return m_InitialValue;
        }

		/// <summary>
		/// Whether the enum is treated as a bitset rather than as sequential values.
		/// </summary>
		private bool m_BitsetStyle;

		/// <summary>
		/// Reads &lt;Enum name="E" initialValue="0" bitset="yes"&gt;&lt;Value name="A" description="..."/&gt;...&lt;/Enum&gt;;
		/// a missing name is reported and gives null.
		/// </summary>
		public static CEnum ParseEnum( XmlNode node )
		{
			if( null == node.Attributes[ "name" ] )
			{
				CErrorManager.GetErrorManager().HandleError( "Missing name from enum definition" );
				return null;
			}

			CEnum result = new CEnum();
			result.m_Name = node.Attributes[ "name" ].Value;
			if( null != node.Attributes[ "initialValue" ] )
				result.m_InitialValue = Int32.Parse( node.Attributes[ "initialValue" ].Value );
			result.m_BitsetStyle = ( null != node.Attributes[ "bitset" ] ) && ( "yes" == node.Attributes[ "bitset" ].Value );

			foreach( XmlNode valueNode in node.SelectNodes( "Value" ) )
			{
				if( null == valueNode.Attributes[ "name" ] )
				{
					CErrorManager.GetErrorManager().HandleError( "Missing name from a value of enum " + result.m_Name );
					return null;
				}
				result.m_NameList.Add( valueNode.Attributes[ "name" ].Value );
				result.m_DescriptionList.Add( null != valueNode.Attributes[ "description" ] ? valueNode.Attributes[ "description" ].Value : null );
			}
			return result;
		}

		/// <summary>
		/// The value of a name: its position plus the initial value, or 1 shifted by its position
		/// for a bitset; -1 when the enum has no such name.
		/// </summary>
		public int GetValue( string name )
		{
			int position = m_NameList.IndexOf( name );
			if( -1 == position )
				return -1;
			return m_BitsetStyle ? ( 1 << position ) : ( m_InitialValue + position );
		}

		public bool OutputStructure( TextWriter output )
		{
			output.WriteLine( "enum " + m_Name );
			output.WriteLine( "{" );
			for( int index = 0; index < m_NameList.Count; ++index )
			{
				string line = "\t" + m_NameList[ index ] + " = " + GetValue( (string)m_NameList[ index ] ) + ",";
				if( null != m_DescriptionList[ index ] )
					line += " // " + m_DescriptionList[ index ];
				output.WriteLine( line );
			}
			output.WriteLine( "};" );
			output.WriteLine();
			return true;
		}

		public bool OutputHelperFunctions( TextWriter output )
		{
			output.WriteLine( "const char *" + m_Name + "_ToString(const " + m_Name + " value)" );
			output.WriteLine( "{" );
			output.WriteLine( "\tswitch(value)" );
			output.WriteLine( "\t{" );
			foreach( string name in m_NameList )
			{
				output.WriteLine( "\t\tcase " + name + ": return \"" + name + "\";" );
			}
			output.WriteLine( "\t}" );
			output.WriteLine( "\treturn NULL;" );
			output.WriteLine( "}" );
			output.WriteLine();
			return true;
		}
	}
}
