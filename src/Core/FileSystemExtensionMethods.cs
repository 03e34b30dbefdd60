using System;
using Zio;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class FileSystemExtensionMethods
    {
        /// <summary>
        /// The last write time of an existing file; false when there is no file at path.
        /// </summary>
        public static bool TryGetLastModified(this IFileSystem fileSystem, UPath path, out DateTime lastModified)
        {
            if (fileSystem.FileExists(path))
            {
                lastModified = fileSystem.GetLastWriteTime(path);
                return true;
            }

            lastModified = default(DateTime);
            return false;
        }
    }
}
