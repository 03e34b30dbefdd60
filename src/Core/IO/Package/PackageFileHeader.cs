/*
 * Package file header: a FourCC magic tag, a version, the item count, and int locations of the
 * item data table and the item info block.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Model;
using SharpDX.Multimedia;

namespace SeldaVik.Core.IO.Package
{
    [ComVisible(false)]
    public struct PackageFileHeader
    {
        public FourCC Magic;
        public PackageVersion Version;
        public int ItemCount;
        public int ItemsDataTableLocation;
        public int ItemsInfoLocation;
    }
}
