using System.Collections;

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
	}
}
