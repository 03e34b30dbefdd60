/*
 * Resolves HLSL include requests for the D3D compiler from three sources.
 * ShaderPartsIncludeHandler is a thin front that stores the parts, the local file system and its
 * root on a ShaderPartsNativeInclude. That object's Open answers each request. A system include
 * (angle brackets) looks first at the parts by IncludeName and then at the root of the system file
 * system. A local include (quotes) looks under the attached local root. Parts and local root must
 * be attached before compiling, because Open reads whatever values were set last.
 */
using SeldaVik.Core.Graphics;
using SharpDX.D3DCompiler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Zio;


namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// Provides basic include functionaly for adding code from IShaderPart to a shader stage via the 'include' statement
    /// </summary>
    [ComVisible(false)]  
    public class ShaderPartsIncludeHandler
    {
        private ShaderPartsNativeInclude systemIncludeHandler;

        public ShaderPartsIncludeHandler(IFileSystem systemIncludeFileSystem)
        {
            systemIncludeHandler = new ShaderPartsNativeInclude(systemIncludeFileSystem);
        }

        public void AttachParts(IReadOnlyList<IShaderPart> shaderParts)
        {
            systemIncludeHandler.ShaderParts = shaderParts;
        }

        public void AttachLocalFileSystem(IFileSystem fileSystem, UPath rootPath)
        {
            systemIncludeHandler.LocalFileSystem = fileSystem;
            systemIncludeHandler.LocalFileSystemRootPath = rootPath;
        }

        /// <summary>
        /// The compiler always receives this same native include object, so each attach call
        /// changes how every later compile resolves includes.
        /// </summary>
        public SharpDX.D3DCompiler.Include Include => systemIncludeHandler;
    }

    /// <summary>
    /// Allows shader includes via IncludeName for shader parts and from a IFileSystem with system or local includes
    /// </summary>
    [ComVisible(false)]
    public class ShaderPartsNativeInclude :Include
    { 
        private readonly IFileSystem fileSystem;

        public IFileSystem LocalFileSystem;
        public UPath LocalFileSystemRootPath;
        /// <summary>
        /// These public fields are written through the handler above; when ShaderParts or
        /// LocalFileSystem is null, Open skips that source.
        /// </summary>
        public IReadOnlyList<IShaderPart> ShaderParts;

        public ShaderPartsNativeInclude(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public IDisposable Shadow {get;set;}
        /// <summary>
        /// Close the specified stream of an included file/IShaderPart
        /// </summary>
        public void Close(Stream stream)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        /// <summary>
        /// Open the specified stream of an included file/IShaderPart
        /// </summary>
        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            // For example, with #include <noise.fxh> the first part in list order whose
            // IncludeName is exactly "noise.fxh" wins; otherwise /noise.fxh in the system file
            // system is tried. The == comparison is ordinal and case-sensitive.
            if(type == IncludeType.System)
            {
                if(ShaderParts != null)
                {
                    for (int i = 0; i < ShaderParts.Count; ++i)
                    {
                        if (ShaderParts[i].IncludeName == fileName)
                        {
                            // The part's Code is fetched again on every include, so a
                            // FileSystemShaderPart rereads its file. The text is encoded as UTF-8
                            // into a fresh stream, which Close disposes.
                            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ShaderParts[i].Code));
                        }
                    }
                }

                if (fileSystem.FileExists("/" + fileName))
                {
                    return fileSystem.OpenFile("/" + fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                }
            }

            if(type == IncludeType.Local)
            {
                if (LocalFileSystem != null)
                {
                    var path =  LocalFileSystemRootPath / new UPath(fileName);
                    if(LocalFileSystem.FileExists(path))
                    {
                        return LocalFileSystem.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.None);
                    }
                }
            }

            // A name found in none of the searched sources yields null. A system include never
            // falls back to the local root, and a local include never looks at the parts.
            return null;
        }

        public void Dispose(){}
    }
}
