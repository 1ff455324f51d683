// Stand-in for the outside rage.ToolLib.Hash, which can't be had here: a 32-bit hash of a string,
// Jenkins' one-at-a-time over the string's ASCII bytes.
namespace rage.ToolLib
{
    using System.Text;

    public class Hash
    {
        private string m_value;

        public string Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                uint hash = 0;
                foreach (byte b in Encoding.ASCII.GetBytes(value))
                {
                    hash += b;
                    hash += hash << 10;
                    hash ^= hash >> 6;
                }

                hash += hash << 3;
                hash ^= hash >> 11;
                hash += hash << 15;
                Key = hash;
            }
        }

        public uint Key { get; private set; }
    }
}
