/*
 * Reverses the bytes of 16- and 32-bit integers, which the compiler uses for big-endian counts,
 * offsets and masks, and finds an XML node's direct child by name.
 */
using System;
using System.Xml;

namespace rage
{
	/**
	 * Various handy utilites.
	 */
	public class CUtility
	{
		public CUtility()
		{
		}

		/// <summary>
		/// Reverses byte order, so 0x11223344 becomes 0x44332211. Applying it twice returns the
		/// input.
		/// </summary>
		public static UInt32 SwapUInt32( UInt32 i )
		{
			byte b1 = (byte)( ( i >> 0  ) & 0xFF );
			byte b2 = (byte)( ( i >> 8  ) & 0xFF );
			byte b3 = (byte)( ( i >> 16 ) & 0xFF );
			byte b4 = (byte)( ( i >> 24 ) & 0xFF );

			UInt32 result = (UInt32)(	( b1 << 24 ) + 
										( b2 << 16 ) +
										( b3 << 8  ) +
										( b4 ) );

			return result;
		}

		public static Int32 SwapInt32( Int32 i )
		{
			byte b1 = (byte)( ( i >> 0  ) & 0xFF );
			byte b2 = (byte)( ( i >> 8  ) & 0xFF );
			byte b3 = (byte)( ( i >> 16 ) & 0xFF );
			byte b4 = (byte)( ( i >> 24 ) & 0xFF );

			Int32 result = (Int32)(	( b1 << 24 ) + 
									( b2 << 16 ) +
									( b3 << 8  ) +
									( b4 ) );

			return result;
		}

		/// <summary>
		/// Swaps the two bytes, so 0x1234 becomes 0x3412.
		/// </summary>
		public static UInt16 SwapUInt16( UInt16 s )
		{
			byte b1 = (byte)( ( s >> 0 ) & 0xFF );
			byte b2 = (byte)( ( s >> 8 ) & 0xFF );

			UInt16 result = (UInt16)( ( b1 << 8  ) +
									  ( b2 ) );

			return result;
		}

		public static Int16 SwapInt16( Int16 s )
		{
			byte b1 = (byte)( ( s >> 0 ) & 0xFF );
			byte b2 = (byte)( ( s >> 8 ) & 0xFF );

			Int16 result = (Int16)( ( b1 << 8  ) +
									( b2 ) );

			return result;
		}


		/**
		 * Search the direct descendant nodes of the specified node for a node
		 * with the specified tag.
		 */
		public static XmlNode FindChildNode( XmlNode node, string name )
		{
			// Only the first match is returned. String.Equals compares ordinally and is
			// case-sensitive, and null is returned when no child matches.
			for( int index = 0; index < node.ChildNodes.Count; ++index )
			{
				if( node.ChildNodes[ index ].Name.Equals( name ) )
					return node.ChildNodes[ index ];
			}

			return null;
		}
	}
	
}
