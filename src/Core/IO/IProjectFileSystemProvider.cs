/*
 * Exposes the project's file system: resolves paths, gives the Windows project path and a Zio
 * IFileSystem, and raises FileSystemChanged.
 */
using System;
using System.Runtime.InteropServices;
using Zio;

namespace SeldaVik.Core.IO
{
    [ComVisible(false)]
    public interface IProjectFileSystemProvider
    {
        string ResolvePath(string path);

        string WindowsProjectPath { get; }

        IFileSystem GetFileSystem();

        event EventHandler FileSystemChanged;
    }
}
