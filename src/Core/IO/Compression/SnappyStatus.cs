/*
 * Result codes of Snappy compression calls: OK, invalid input, or buffer too small.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Compression
{
    [ComVisible(false)]
    public enum SnappyStatus
    {
        OK = 0,
        InvalidInput = 1,
        BufferTooSmall = 2
    }
}
