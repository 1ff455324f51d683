/*
 * Drives the compilation of XML object instances into a binary stream. It owns a schema manager
 * that maps element names to object definitions, plus a template manager, and it keeps per-run
 * records that definitions fill in while serialising. Compiled objects are recorded by name with
 * offset and byte size, and strings are pooled into a deduplicated table that SerialiseStringTable
 * writes out. Stream offsets of object and string references are kept in call order.
 * LoadTypeDefinitions must succeed before CompileObject can resolve elements, and the endianness
 * flag decides whether counts and offsets are byte-swapped.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text;


namespace rage
{
	public partial class CObjectCompiler
	{
		public CObjectCompiler( bool bBigEndian, string classFactoryName, string classFactoryReturnType, bool usesBucketAllocator, bool use3ByteNameTableOffset )
		{
			m_SchemaManager = new CSchemaManager( classFactoryName, classFactoryReturnType, usesBucketAllocator );
			m_ClassFactoryName = classFactoryName;
			m_ClassFactoryReturnType = classFactoryReturnType;
			m_UsesBucketAllocator = usesBucketAllocator;

			m_bBigEndian = bBigEndian;
			m_IsOutputAligned		= true;
			m_TemplateManager		= new CTemplateManager();
			m_Use3ByteNameTableOffset = use3ByteNameTableOffset;

			Init();
		}

		/// <summary>
		/// Matches the other constructor, except that the bucket allocator flag is always false.
		/// </summary>
		public CObjectCompiler( bool bBigEndian, string classFactoryName, string classFactoryReturnType, bool use3ByteNameTableOffset )
		{
			m_SchemaManager = new CSchemaManager( classFactoryName, classFactoryReturnType, false );
			m_ClassFactoryName = classFactoryName;
			m_ClassFactoryReturnType = classFactoryReturnType;
			m_UsesBucketAllocator = false;

			m_bBigEndian = bBigEndian;
			m_IsOutputAligned		= true;
			m_TemplateManager		= new CTemplateManager();
			m_Use3ByteNameTableOffset = use3ByteNameTableOffset;

			Init();
		}

		/// <summary>
		/// The paths and prefix are stored only after a successful load, so ReLoadTypeDefinitions
		/// repeats the last load that succeeded.
		/// </summary>
		public bool LoadTypeDefinitions( string typeDefinitions, string classPrefix, string classIncludePath )
		{
			if( false == m_SchemaManager.LoadObjectDefinitions( typeDefinitions, classPrefix, classIncludePath ) )
				return false;
			m_TypeDefinitions	= typeDefinitions;
			m_ClassPrefix		= classPrefix;
			m_ClassIncludePath	= classIncludePath;
			return true;
		}

		/// <summary>
		/// The new schema manager gets the factory name, return type and bucket allocator flag that
		/// were passed to the constructor.
		/// </summary>
		public bool ReLoadTypeDefinitions()
		{
			if( null != m_SchemaManager )
				m_SchemaManager.Dispose();

			m_SchemaManager = new CSchemaManager( m_ClassFactoryName, m_ClassFactoryReturnType, m_UsesBucketAllocator );
			return LoadTypeDefinitions( m_TypeDefinitions, m_ClassPrefix, m_ClassIncludePath );
		}

		public bool LoadTemplates( XmlDocument xmlDoc )
		{
			return m_TemplateManager.LoadTemplates( xmlDoc, this );
		}

		/// <summary>
		/// Clears object records, reference lists, the string table and the name filter, while
		/// loaded definitions and templates are kept. Both constructors call it.
		/// </summary>
		public void Init()
		{
			m_ObjectLookup		= new ArrayList();
			m_ObjectHashLookup	= new Hashtable();
			m_ObjectReferences	= new ArrayList();
			m_StringTableReferences	= new ArrayList();
			m_StringTable		= new ArrayList();

			m_ObjectNameToCompile	= null;
		}

		public bool CompileObjects( string strPath, BinaryWriter output )
		{
			XmlDocument xmlDoc = null;

			xmlDoc = new XmlDocument();

			// A load failure is reported to the error manager and turned into false rather than
			// propagating.
			try 
			{
				xmlDoc.Load( strPath );
			} 
			catch( Exception e )
			{
				CErrorManager errMgr = CErrorManager.GetErrorManager();
				errMgr.HandleException( e );

				return false;
			}

			return CompileObjects( xmlDoc, output );
		}

		public bool CompileObject( XmlNode node, BinaryWriter output )
		{
			CObjectDef objectDef = null;
			// The element name selects the definition. An element with no matching definition
			// returns false, with nothing reported here.
			objectDef = m_SchemaManager.GetObjectDefinition( node.Name );

			if( null == objectDef )
				return false;

			return objectDef.SerialiseInstance( node, output, this );
		}

		public int FindObjectOffset( string name )
		{
			// A null name and an unrecorded name both give -1.
			if( null == name )
				return -1;

			CompiledObject compiledObject = m_ObjectHashLookup[ name ] as CompiledObject;

			if( null == compiledObject )
				return -1;

			return compiledObject.offset;
		}

		public int FindObjectSize( string name )
		{
			CompiledObject compiledObject = null;

			compiledObject = m_ObjectHashLookup[ name ] as CompiledObject;

			if( null == compiledObject )
				return -1;

			return compiledObject.bytes;
		}

		public bool IsOutputBigEndian()
		{
			return m_bBigEndian;
		}
		
		public void SetBigEndian( bool isBigEndian )
		{
			m_bBigEndian = isBigEndian;
		}

		/// <summary>
		/// Offsets accumulate in call order with no duplicate check, and Init empties the list.
		/// </summary>
		public void RecordObjectReference( long offset )
		{
			m_ObjectReferences.Add( offset );
		}
		

		public void RecordStringTableReference( long offset )
		{
			m_StringTableReferences.Add( offset );
		}
		

		public int AddToStringTable( string bankName )
		{
			// A null string is not stored and gets -1. A repeated string gets its first index:
			// adding "a", "b", "a" returns 0, 1, 0.
			if( null == bankName )
				return -1;

			// This is a little inefficient, but less problematic than using a Hashtable which may or may not
			// sort the keys, and is possibly different from MSVC to C#
			int stringIndex = m_StringTable.IndexOf( bankName );
			if( -1 == stringIndex )
			{
				stringIndex = m_StringTable.Count;
				m_StringTable.Add( bankName );
			}
			return stringIndex;
		}

		public void SerialiseStringTable( BinaryWriter output )
		{
			string bankName = null;
			byte[] bytes = null;
			uint nextStringOffset = 0;
			int index;

			// The layout is a 32-bit count, then one 32-bit offset per string, then the strings'
			// ASCII bytes. Offsets are relative to the first string byte, so "ab" and "cde" get 0
			// and 3. In big-endian mode the count and offsets are byte-swapped; otherwise
			// BinaryWriter writes them little-endian.
			if( m_bBigEndian )
				output.Write( CUtility.SwapInt32( m_StringTable.Count ) );
			else
				output.Write( m_StringTable.Count );

			for( index = 0; index < m_StringTable.Count; ++index )
			{
				bankName = (string)m_StringTable[index];

				if( m_bBigEndian )
					output.Write( CUtility.SwapInt32( (int)nextStringOffset ) );
				else
					output.Write( nextStringOffset );

				// Length counts characters, which matches the single byte per character that
				// Encoding.ASCII writes.
				nextStringOffset += (uint)( bankName.Length + 1 );
			}

			for( index = 0; index < m_StringTable.Count; ++index )
			{
				bytes = Encoding.ASCII.GetBytes( (string)m_StringTable[index] );
				output.Write( bytes );
				// One zero terminator byte after the string, an empty one included.
				output.Write( (byte)0 );
			}
		}

		public void RecordNewObject( string objectName, int offset, int size )
		{
			RecordCompiledObject( objectName, offset, size );
		}

		/// <summary>
		/// Unknown names are ignored. CompiledObject is used with "as", so it is a reference type,
		/// and the update is also seen through m_ObjectLookup.
		/// </summary>
		public void UpdateObjectSizeAndOffset( string objectName, int offset, int size )
		{
			CompiledObject compiledObject = null;
			compiledObject = m_ObjectHashLookup[ objectName ] as CompiledObject;
			if( null != compiledObject )
			{
				compiledObject.bytes	= size;
				compiledObject.offset	= offset;
			}
		}

		public CEnum FindEnum( string enumName )
		{
			return m_SchemaManager.FindEnum( enumName );
		}

		public CSchemaManager GetSchemaManager()
		{
			return m_SchemaManager;
		}

		/// <summary>
		/// Sums each recorded name's length plus one terminator, in recording order. Names "a" and
		/// "bc" give 2 + 3 = 5.
		/// </summary>
		public UInt32 GetNextNameTableOffset()
		{
			UInt32 offset = 0;
			for( int index = 0; index < m_ObjectLookup.Count; ++index )
			{
				offset += (UInt32)( (CompiledObject)( m_ObjectLookup[ index ] ) ).name.Length + 1;
			}
			return offset;
		}

		public int GetSchemaVersion()
		{
			return (int)m_SchemaManager.GetSchemaVersion();
		}

		public bool IsCompressionDisabled()
		{
			return m_IsCompressionDisabled;
		}

		public bool IsOutputAligned()
		{
			return m_IsOutputAligned;
		}

		public bool Use3ByteNameTableOffset()
		{
			return m_Use3ByteNameTableOffset;
		}

		public string GetTypeDefinitionsPath()
		{
			return m_TypeDefinitions;
		}

		public void DisableCompression()
		{
			m_IsCompressionDisabled = true;
		}

		public CTemplateManager GetTemplateManager()
		{
			return m_TemplateManager;
		}

		public void SetObjectNameFilter( string objectName )
		{
			m_ObjectNameToCompile = objectName;
		}
	
		// PRIVATE

		private void CheckForWarningsAndErrors( XmlNode node )
		{
			// Walks the whole subtree depth-first and passes the text of every element named
			// exactly "Warning" or "Error" to the error manager.
			if( node.Name.Equals( "Warning" ) )
			{
				CErrorManager errMgr = CErrorManager.GetErrorManager();
				errMgr.HandleWarning( node.InnerText );
			}
			else if( node.Name.Equals( "Error" ) )
			{
				CErrorManager errMgr = CErrorManager.GetErrorManager();
				errMgr.HandleError( node.InnerText );
			}

			for( int index = 0; index < node.ChildNodes.Count; ++index )
			{
				CheckForWarningsAndErrors( node.ChildNodes[ index ] );
			}
		}

		private void RecordCompiledObject( string name, int offset, int numBytes )
		{
			CompiledObject compiledObject = null;
			compiledObject = new CompiledObject();
			compiledObject.name		= name;
			compiledObject.offset	= offset;
			compiledObject.bytes	= numBytes;

			m_ObjectLookup.Add(	compiledObject );
			// Hashtable.Add throws for a name already present, so each name can be recorded only
			// once between calls to Init.
			m_ObjectHashLookup.Add( name, compiledObject );

			CErrorManager errMgr = CErrorManager.GetErrorManager();
			errMgr.RecordObjectSize( name, (uint)numBytes );
		}

		// DATA

		private CSchemaManager		m_SchemaManager;
		private CTemplateManager	m_TemplateManager;

		/// <summary>
		/// Both collections hold the same CompiledObject instances. The list keeps recording order,
		/// and the table gives lookup by name.
		/// </summary>
		private ArrayList	m_ObjectLookup;
		private Hashtable	m_ObjectHashLookup;
		private ArrayList	m_StringTable;
		private ArrayList	m_ObjectReferences;
		private ArrayList	m_StringTableReferences;

		private string		m_TypeDefinitions;
		private string		m_ClassPrefix;
		private string		m_ClassIncludePath;

		private string		m_ClassFactoryName;
		private string		m_ClassFactoryReturnType;
		private bool		m_UsesBucketAllocator;

		private string		m_ObjectNameToCompile;

		private bool		m_bBigEndian;
		/// <summary>
		/// False until DisableCompression is called; nothing in this class sets it back.
		/// </summary>
		private bool		m_IsCompressionDisabled;
		private bool		m_IsOutputAligned;
		private bool		m_Use3ByteNameTableOffset;
	}
}
