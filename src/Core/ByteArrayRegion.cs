using System.Runtime.InteropServices;

/// <summary>
/// Repsenents a region in the array. Usefull for string buffer collector
/// </summary>
namespace SeldaVik.Core
{
    [ComVisible(false)]
    public struct ByteArrayRegion
    {
        public byte[] Data;
        public int Offset;
        public int Length; // In bytes (not chars)

        /// <summary>
        /// Covers the whole array; a null array throws on the Length read.
        /// </summary>
        public ByteArrayRegion(byte[] data)
        {
            Data = data;
            Offset = 0;
            Length = data.Length;
        }

        /// <summary>
        /// Offset and length are not checked against the array bounds.
        /// </summary>
        public ByteArrayRegion(byte[] data, int offset, int length)
        {
            Data = data;
            Offset = offset;
            Length = length;
        }
    }
}
