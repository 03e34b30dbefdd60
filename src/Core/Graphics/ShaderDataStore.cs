using System;
using System.Runtime.InteropServices;
using Zio;


namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Uses Zio.IFileSystem for IO operations. With this we can have apps running on Unix, Windows, and other and manage the resource loading/packing (e.g. indivdual directories on unix, or packed zips on Windows)   
    /// </summary>
    [ComVisible(false)]  
    public class ShaderDataStore
    {
        private readonly IFileSystem fileSystem;
        public IFileSystem FileSystem { get { return fileSystem; } }

        /// <summary>
        /// The file system is required; shader paths are resolved through it.
        /// </summary>
        public ShaderDataStore(IFileSystem fileSystem)
        {
            if(fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            this.fileSystem = fileSystem;
        }
    }
}
