/*
 * Holds one object type's schema: an ordered list of field definitions, an optional base class,
 * and packing, compression and alignment settings. It turns an XML instance into binary output.
 * Each per-instance pass handles the base class before its own fields, so base fields always come
 * first. Compilation runs BeginCompilation, Compile and FinishCompilation over the same node, each
 * stopping at the first false. GenerateOverrideFlags walks fields in Compile's order to collect
 * tristate values and override settings.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;


namespace rage
{ 
    /**
	 * This class describes a defined object. It contains an arrray of definition
	 * fields.
	 */
	public partial class CObjectDef
	{	
		private UInt32			m_Alignment;
		private Boolean			m_IsPacked;
		private Boolean			m_IsAbstract;
		private Boolean			m_IsCompressed;
		private CObjectDef		m_BaseClass;
		private ArrayList		m_fields;
		private Hashtable		m_attributes;
		private byte			m_classID;
		private String			m_name;
		private String			m_classPrefix;
		private String			m_ClassIncludePath;
		private ArrayList		m_Validators;

		/// <summary>
		/// Only the packed flag is set here; the field list, base class and other settings keep
		/// their defaults until assigned.
		/// </summary>
		public CObjectDef()
		{
			m_IsPacked = true;
		}

		public static CObjectDef ParseObjectDef( XmlNode node, bool bDefaultPacked )
		{
		 	return ParseObjectDef( node, null, bDefaultPacked );
		}

		public void setClassID( byte classId )
		{
			m_classID = classId;
		}

		public void setClassIncludePath( String classIncludePath )
		{
			m_ClassIncludePath = classIncludePath;
		}

		public byte getClassID()
		{
			return m_classID;
		}

		public String getName()
		{
			return m_name;
		}

		public String getClassIncludePath()
		{
			return m_ClassIncludePath;			
		}

		public String getInstanceName( XmlNode node )
		{
			String name;
			name = node.Attributes["name"].Value;
			return name;
		}

		public string getInstanceDescription( XmlNode node )
		{
			// Returns the text of the first direct child named "Description", or null if there is
			// none.
			for( int index = 0; index < node.ChildNodes.Count; ++index )
			{
				if( 0 == node.ChildNodes[ index ].Name.CompareTo("Description") )
					return node.ChildNodes[ index ].InnerText;
			}
			return null;
		}

		public void setClassPrefix( String prefix )
		{
			m_classPrefix = prefix;
		}

		public bool getIsAbstract()
		{
			return m_IsAbstract;
		}

		public bool getIsCompressed()
		{
			return m_IsCompressed;
		}

		public String getClassPrefix()
		{
			return m_classPrefix;
		}

		public ArrayList GetValidators()
		{
			return m_Validators;
		}

		public CObjectDef getBaseClass()
		{
			return m_BaseClass;
		}

		public bool BeginCompilation( XmlNode node, BinaryWriter output, CObjectCompiler cs )
		{
			if( null != m_BaseClass )
			{
				if( false == m_BaseClass.BeginCompilation( node, output, cs ) )
					return false;
			}

			for( int itr = 0; itr < m_fields.Count; ++itr )
			{
				// Fields get this level's definition, so base-class fields see the base
				// definition. FinishCompilation instead passes the caller's objectDef to every
				// level.
				if( false == ( m_fields[ itr ] as CFieldDef ).BeginCompilation( node, output, this, cs ) )
					return false;
			}
			return true;
		}

		public bool Compile( XmlNode node, BinaryWriter output, CObjectCompiler cs )
		{
			if( null != m_BaseClass )
			{
				if( false == m_BaseClass.Compile( node, output, cs ) )
					return false;
			}

			CFieldDef fieldDef = null;
			UInt32 fieldMask		= 0;
			UInt32 field			= 0;
			long savedPosition;
			long current = output.BaseStream.Position;

			// A compressed class first writes a 4-byte zero placeholder, which is patched after
			// its fields. Each level of the base chain writes its own mask ahead of its own
			// fields.
			if( true == getIsCompressed() ) 
			{
				output.Write( fieldMask );
			}

			for( int i = 0; i < m_fields.Count; ++i )
			{
				fieldDef = m_fields[ i ] as CFieldDef;

				// Ignored fields take no mask bit and push no error context.
				if( true == fieldDef.ShouldBeIgnored() )
					continue;

				CErrorManager errMgr = CErrorManager.GetErrorManager();
				errMgr.PushContext( ContextType.CONTEXT_TYPE_FIELD, fieldDef.getName() );

				// Tristate fields are not serialised here and take no bit.
				if( CFieldDef.FT_TRISTATE != fieldDef.getType() )
				{
					XmlNode thisNode = null;
					for( int childIndex = 0; childIndex < node.ChildNodes.Count; ++childIndex )
					{
						// The value comes from the first direct child whose name equals the field
						// name. If there is none, thisNode stays null and is passed on as is.
						if( fieldDef.getName().Equals( node.ChildNodes[ childIndex ].Name ) )
						{
							thisNode = node.ChildNodes[ childIndex ];
							break;
						}
					}


					bool hasFieldData	= false;
					bool isDefault		= false;

					// when compressing, fields holding their default value are left out
					if( ( true == getIsCompressed() ) && ( false == cs.IsCompressionDisabled() )
					&&  ( true == fieldDef.IsDefaultValue( thisNode ) ) )
					{
						isDefault = true;
					}

					hasFieldData = false;

					// Defaults are skipped only when the class is compressed and the compiler has
					// not disabled compression. A skipped field still advances the bit index,
					// leaving its bit clear.
					if( false == isDefault ) 
					{
						hasFieldData = fieldDef.Serialise( thisNode, output, this, cs );
						
						// The context is popped before failing, but bytes already written stay in
						// the stream.
						if( false == hasFieldData )
						{
							errMgr.PopContext();
							return false;
						}

						// Example: with fields B, C (tristate), D (default, skipped) and E, B
						// takes bit 0 and E takes bit 2, so the mask is 5.
						fieldMask = fieldMask | ( (UInt32)1 << (int)field );
					}

					field++;
				}

				errMgr.PopContext();
			}

			//  Fill in bitfield at the start of the object to indicate which fields are there.
			if( true == getIsCompressed() )
			{
				// The mask is written back at the recorded start, swapped for big-endian output.
				// The stream then returns to the end of the fields.
				savedPosition = output.BaseStream.Position;
				output.BaseStream.Seek( current, SeekOrigin.Begin );
				if( true == cs.IsOutputBigEndian() )
					fieldMask = CUtility.SwapUInt32( fieldMask );
				output.Write( fieldMask );
				output.BaseStream.Seek( savedPosition, SeekOrigin.Begin ); // put position indicator back to a consistent place
			}

			return true;
		}

		public bool FinishCompilation( XmlNode node, BinaryWriter output, CObjectDef objectDef, CObjectCompiler cs )
		{
			if( null != m_BaseClass )
			{
				if( false == m_BaseClass.FinishCompilation( node, output, objectDef, cs ) )
					return false;
			}

			for( int index = 0; index < m_fields.Count; ++index )
			{
				if( false == ( m_fields[ index ] as CFieldDef ).FinishCompilation( node, output, objectDef, cs ) )
					return false;
			}

			return true;
		}


		// this function has to mirror the logic in Compile()
		public void GenerateOverrideFlags( XmlNode node, ArrayList overrideFlags, ArrayList flags )
		{
			if( null != m_BaseClass )
			{
				m_BaseClass.GenerateOverrideFlags( node, overrideFlags, flags );
			}

			string overrideParentVal = null;
			CFieldDef fieldDef = null;

			for( int itr = 0; itr < m_fields.Count; ++itr )
			{
				fieldDef = ((CFieldDef)m_fields[ itr ]);

				// This check runs before the ignore check, so an ignored tristate field still adds
				// a flag.
				if( CFieldDef.FT_TRISTATE == fieldDef.getType() )
				{
					flags.Add( fieldDef.GetTristateValue( CUtility.FindChildNode( node, fieldDef.getName() ) ) );
					continue;
				}

				if( ( true == fieldDef.ShouldBeIgnored() ) || ( false == fieldDef.ShouldAllowOverrideControl() ) )
				{
					continue;
				}

				XmlNode thisNode = CUtility.FindChildNode( node, fieldDef.getName() );

				// A missing child element and a missing "overrideParent" attribute both record
				// "no".
				if( ( null != thisNode ) && ( null != thisNode.Attributes[ "overrideParent" ] ) )
				{
					overrideParentVal = thisNode.Attributes[ "overrideParent" ].Value;
				}
				else
				{
					overrideParentVal = "no";
				}

				overrideFlags.Add( overrideParentVal );
			}
		}

		public UInt32 GetAlignment()
		{
			return m_Alignment;
		}

		public bool GetIsPacked()
		{
			return m_IsPacked;
		}

		public UInt32 GetLargestAlignment()
		{
			// A packed class reports 1, whatever its base or fields.
			if( GetIsPacked() )
				return 1;

			UInt32 largestAlignment;
			// An unpacked root starts at 4, so it never returns less than 4; a packed base
			// contributes 1. Example: an unpacked root with fields aligned to 1 and 8 returns 8.
			if( null != m_BaseClass )
				largestAlignment = m_BaseClass.GetLargestAlignment();
			else
				largestAlignment = CFieldDef.FT_DEFAULT_ALIGNMENT;

			CFieldDef curField = null;
			UInt32 iAlignment;
			for( int iField = 0; iField < m_fields.Count; ++iField )
			{
				curField = ( m_fields[ iField ] as CFieldDef );

				if( curField.ShouldBeIgnored() )
					continue;

				iAlignment = curField.GetAlignment();
				if( iAlignment > largestAlignment )
				{
					largestAlignment = iAlignment;
				}

				// A composite field with more than one occurrence also raises the result to its
				// element type's size.
				if( curField.getType() == CFieldDef.FT_COMPOSITE )
				{
					CCompositeFieldDef compositeFieldDef = curField as CCompositeFieldDef;
					if( compositeFieldDef.GetMaxOccurs() > 1 )
					{
						UInt32 typeSize = CFieldDef.GetFieldSize( compositeFieldDef.GetNumType() );
						if( typeSize > largestAlignment )
						{
							largestAlignment = typeSize;
						}
					}
				}
			}
			return largestAlignment;
		}

		public ArrayList GetFields()
		{
			return m_fields;
		}	
	}
}
