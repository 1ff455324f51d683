/*
 * Builds a field definition for an allocated-space entry from an XML node, keeping its maximum
 * size and initial value text. It reports 1-byte alignment, never counts as holding a default
 * value, and refuses default-constructor generation.
 */
using System;
using System.Xml;

namespace rage
{
	public partial class CAllocatedSpaceFieldDef : CFieldDef
	{
		private int		m_maxSize;
		private string	m_initialValue;

		public CAllocatedSpaceFieldDef()
		{
			m_maxSize = 0;
			m_initialValue = null;
		}

		public override UInt32 GetAlignment()
		{
			return 1;
		}

		public override bool IsDefaultValue( XmlNode node )
		{
			return false;
		}

		public override bool CanGenerateDefaultConstructor()
		{
			return false;
		}

		public static CAllocatedSpaceFieldDef ParseAllocatedSpaceFieldDef( XmlNode node )
		{
			CAllocatedSpaceFieldDef result = null;

			result = new CAllocatedSpaceFieldDef();

			// Both "max" and "initialValue" are required. If either is missing, an error is
			// reported and the whole parse yields null. A non-numeric max throws from Int32.Parse
			// instead of going through the error manager.
			if( null != node.Attributes[ "max" ] )
			{
				result.m_maxSize = Int32.Parse( node.Attributes[ "max" ].Value );

				// Sizes above 254 only raise a warning; the parsed size is still kept.
				if( 254 < result.m_maxSize )
				{
					CErrorManager errMgr = CErrorManager.GetErrorManager();
					errMgr.HandleWarning("AllocatedSpaceField::max is greater than 254 - increase size of numElems field" );
				}

			}
			else
			{
				CErrorManager errMgr = CErrorManager.GetErrorManager();
				errMgr.HandleError("Missing max from allocated space field definition" );

				return null;
			}

			if( null != node.Attributes[ "initialValue" ] )
			{
				result.m_initialValue = node.Attributes[ "initialValue" ].Value;
			}
			else
			{
				CErrorManager errMgr = CErrorManager.GetErrorManager();
				errMgr.HandleError("Missing initialValue from allocated space field definition" );

				return null;
			}

			return result;
		}
	}
}
