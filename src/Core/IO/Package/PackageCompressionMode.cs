/*
 * Compression applied to a package item: none, LZ or Snappy.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Package
{
    [ComVisible(false)]
    public enum PackageCompressionMode
    {
        None, LZ, Snappy
    }
}
