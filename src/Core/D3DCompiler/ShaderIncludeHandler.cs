using SharpDX.D3DCompiler;
using System.Runtime.InteropServices;
using Zio;


namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// Provides basic include functionaly foradding code from a IFileSystem to a shader stage via the 'include' statement
    /// </summary>
    [ComVisible(false)]  
    public class ShaderIncludeHandler
    {
        private SystemIncludeHandler systemIncludeHandler;

        public ShaderIncludeHandler(IFileSystem systemIncludeFileSystem)
        {
            systemIncludeHandler = new SystemIncludeHandler(systemIncludeFileSystem);
        }

        /// <summary>
        /// Sets the local file system and root on the wrapped handler. They stay in effect for
        /// every compilation until the next call.
        /// </summary>
        public void AttachLocalFileSystem(IFileSystem fileSystem, UPath rootPath)
        {
            systemIncludeHandler.LocalFileSystem = fileSystem;
            systemIncludeHandler.LocalFileSystemRootPath = rootPath;
        }

        public SharpDX.D3DCompiler.Include Include => systemIncludeHandler;
    }
}
