/*
 * Resolves shader include requests for the SharpDX compiler. System includes are looked up at the
 * root of the file system given to the constructor, and local includes in LocalFileSystem under
 * LocalFileSystemRootPath. Open returns null when no file is found, and Close disposes each stream
 * the compiler hands back.
 */
using SharpDX.D3DCompiler;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    [ComVisible(false)]
    public class SystemIncludeHandler : Include
    {

        readonly IFileSystem fileSystem;

        public SystemIncludeHandler(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Both fields must be set before compiling for quoted includes to resolve; while
        /// LocalFileSystem is null, every local include yields null.
        /// </summary>
        public IFileSystem LocalFileSystem;
        public UPath LocalFileSystemRootPath;

        public IDisposable Shadow { get; set; }

        public void Close(Stream stream)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            switch (type)
            {
                case IncludeType.System:
                    // A system include named common.hlsl becomes the absolute path /common.hlsl in
                    // fileSystem.
                    string path = "/"+fileName;

                    if (fileSystem.FileExists(path))
                    {
                        return fileSystem.OpenFile(path, FileMode.Open, FileAccess.Read, System.IO.FileShare.None);
                    }
                    break;
                case IncludeType.Local:

                    if (LocalFileSystem != null)
                    {
                        var pathLocal = LocalFileSystemRootPath / fileName;

                        if (LocalFileSystem != null && LocalFileSystem.FileExists(pathLocal))
                        {
                            return LocalFileSystem.OpenFile(pathLocal, FileMode.Open, FileAccess.Read, System.IO.FileShare.None);
                        }
                    }
                    break;
            }


            return null;
        }

        public void Dispose()
        {
        }
    }
}
