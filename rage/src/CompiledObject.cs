namespace rage
{
    /// <summary>
    /// CompiledObject - the name, offset and size in bytes of a compiled object.
    /// </summary>
    internal class CompiledObject
    {
        /// <summary>
        /// Offset and size are both measured in bytes.
        /// </summary>
        public int offset;
        public int bytes;
        public string name;

        public CompiledObject()
        {
        }
    }
}
