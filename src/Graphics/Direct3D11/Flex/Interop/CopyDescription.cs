namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    /// <summary>
    /// Custom description for copy operation
    /// </summary>
    public struct CopyDescription
    {
        /// <summary>
        /// Offset to read from in the source buffer
        /// </summary>
        public int srcOffset;

        /// <summary>
        /// Offset to write to in the destination buffer
        /// </summary>
        public int dstOffset;

        /// <summary>
        /// Number of elements to copy
        /// </summary>
        public int elementCount;

        /// <summary>
        /// Both offsets start at 0: new CopyDescription(100) copies source elements 0-99 into
        /// destination elements 0-99.
        /// </summary>
        public CopyDescription(int elementCount)
        {
            srcOffset = 0;
            dstOffset = 0;
            this.elementCount = elementCount;
        }
    }
}
