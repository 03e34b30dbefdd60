/*
 * One package entry, made of its info record and its raw data bytes.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Package
{
    [ComVisible(false)]
    public struct PackageItem
    {
        public PackageItemInfo Info;
        public byte[] Data;
    }
}
