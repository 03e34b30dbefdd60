/*
 * Compresses and decompresses a slice of a byte array with the Snappier library, returning a new
 * array each time.
 */
using System.Runtime.InteropServices;
using Snappier;

namespace SeldaVik.Core.IO.Compression
{
    [ComVisible(false)]
    public static class SnappyCodec
    {
        /// <summary>
        /// Only the bytes from offset through offset + length - 1 are read. The span constructor
        /// throws if that range lies outside the array.
        /// </summary>
        public static byte[] Compress(byte[] input, int offset, int length)
        {
            return Snappy.CompressToArray(new System.ReadOnlySpan<byte>(input, offset, length));
        }

        public static byte[] Uncompress(byte[] input, int offset, int length)
        {
            return Snappy.DecompressToArray(new System.ReadOnlySpan<byte>(input, offset, length));
        }
    }
}
