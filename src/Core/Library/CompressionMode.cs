/*
 * Compression codes (None 0, LZ 1, Snappy 2), in the same order as PackageCompressionMode.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public enum CompressionMode
    {
        None = 0,
        LZ = 1,
        Snappy = 2
    }
}
