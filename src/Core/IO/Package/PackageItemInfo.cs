/*
 * Per-item record holding item and type Guids, the compression mode, an embedded or file-reference
 * location, and the uncompressed length.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Package
{
    [ComVisible(false)]
    public struct PackageItemInfo
    {
        public Guid Id;
        public Guid TypeId;
        public PackageCompressionMode CompressionMode;
        public PackageItemLocation Location;
        public long UncompressedLength;
    }
}
