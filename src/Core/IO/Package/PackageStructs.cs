/*
 * A four-character magic code and version 1.0 identify a package file in its header.
 */
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Multimedia;

namespace SeldaVik.Core.IO.Package
{   
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PackageConstants
    {
        /// <summary>
        /// The FourCC is built from these four characters and written as the header's Magic field
        /// by PackageWriter.
        /// </summary>
        public static readonly FourCC Magic = new FourCC("FLPK");

        public static readonly PackageVersion Version1 = new PackageVersion(1, 0);
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public struct PackageVersion
    {
        public int Major;
        public int Minor;

        public PackageVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }
    }
}
