/*
 * Helpers that read a package from bytes loaded through a Zio file system, write packed items to a
 * file, and decode one item as text.
 */
using System;
using System.Text;

using Zio;

namespace SeldaVik.Core.IO.Package
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PackageExtentions
    {
        public static PackageReader FromFile(IFileSystem fileSystem, UPath path)
        {
            return PackageReader.FromByteArray(fileSystem.ReadAllBytes(path));
        }

        public static void WriteToFile(this IFileSystem fileSystem, UPath path, params PackageItem[] items)
        {
            fileSystem.WriteAllBytes(path, PackageWriter.PackItems(items));
        }

        public static string ReadString(this PackageReader packageReader, Guid id)
        {
            byte[] rawData = packageReader.Read(id);
            // Encoding.Default depends on the platform, so the text must have been written with
            // the matching encoding.
            return System.Text.Encoding.Default.GetString(rawData);
        }

    }
}
