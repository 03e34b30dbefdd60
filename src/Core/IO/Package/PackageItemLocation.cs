/*
 * Whether item data is embedded (0) or held as a file reference (1).
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Package
{
    [ComVisible(false)]
    public enum PackageItemLocation
    {
        Embedded = 0, FileReference = 1
    }
}
