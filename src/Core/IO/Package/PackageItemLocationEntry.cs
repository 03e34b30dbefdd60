/*
 * A 64-bit location and size pair for one item's data.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Package
{
    [ComVisible(false)]
    public struct PackageItemLocationEntry
    {
        public long Location;
        public long Size;
    }
}
