/*
 * Resolves a Windows-style path to a file system and a Zio path: rooted paths go to the physical
 * file system, and relative ones go to the project file system.
 */
using System.IO;
using Zio;

namespace SeldaVik.Core.IO
{
    public static class FileSystemProviderExtensionMethods
    {
        public static IFileSystem ProjectOrRootFileSystem(this FileSystemProvider fileSystemProvider, string windowsPath, out UPath fsPath)
        {
            if (Path.IsPathRooted(windowsPath))
            {
                var fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Physical);
                fsPath = fileSystem.ConvertPathFromInternal(windowsPath);

                return fileSystem;
            }
            else
            {
                var fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Project);

                // Backslashes become slashes and a leading slash is added, e.g. "media\clip.mp4"
                // becomes "/media/clip.mp4"; if that is not a valid UPath, the path is joined to
                // WindowsProjectPath and resolved on the physical file system.
                if (UPath.TryParse("/" + windowsPath.Replace('\\', '/'), out fsPath))
                    return fileSystemProvider.GetFileSystem(FileSystemType.Project);

                fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Physical);
                windowsPath = Path.Combine(fileSystemProvider.ProjectFileSystemProvider.WindowsProjectPath, windowsPath);
                fsPath = fileSystem.ConvertPathFromInternal(windowsPath);

                return fileSystem;
            }
        }
    }
}
