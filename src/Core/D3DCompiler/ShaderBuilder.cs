/*
 * Compiles the shader file named by a ShaderDescriptor from the data store's file system into
 * ShaderByteCode. Before each compile it points the shared include handler at the folder holding
 * the shader file. It then passes the handler's Include object to Utilities.Compile, and any
 * reported error or missing bytecode becomes a ShaderCompilationException. Because the include
 * handler is shared state, its local root always reflects the most recent GetByteCode call.
 */
using SeldaVik.Core.Graphics;
using SharpDX.D3DCompiler;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Zio;


namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// The default ShaderByteCode builder based on fxc.exe
    /// </summary>
    [ComVisible(false)]
    public class ShaderBuilder : IShaderByteCodeBuilder
    {
        private readonly ShaderDataStore dataStore;
        private readonly ShaderIncludeHandler includeHandler;

        public ShaderBuilder(ShaderDataStore dataStore, ShaderIncludeHandler includeHandler)
        {
            if (dataStore == null)
                throw new ArgumentNullException(nameof(dataStore));
            this.dataStore = dataStore;
            this.includeHandler = includeHandler;
        }

        /// <inheritdoc />
        public DateTime GetLastWriteTime(ShaderDescriptor shaderDescriptor)
        {
            return Directory.GetLastWriteTimeUtc(dataStore.FileSystem.ConvertPathToInternal(shaderDescriptor.Path));
        }

        /// <inheritdoc />
        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            //  make sure that Include("filename") will search at the same location.
             var curDir = dataStore.FileSystem.GetFileEntry(shaderDescriptor.Path).Parent;
            // This must run before Compile: the handler takes the shader file's parent directory
            // as its local include root, replacing whatever root an earlier compile left behind.
            includeHandler.AttachLocalFileSystem(dataStore.FileSystem, curDir.Path);

            var result = Utilities.Compile(shaderDescriptor, dataStore.FileSystem, includeHandler.Include);
            // A result with no errors but null bytecode is still treated as a failure, so callers
            // get either usable bytecode or the exception carrying the compiler message.
            if (result.HasErrors || result.Bytecode == null)
            {
                throw new ShaderCompilationException(shaderDescriptor, result.Message);
            }

            return new ShaderByteCode(shaderDescriptor.ShaderType, result);
        }

        /// <inheritdoc />
        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return dataStore.FileSystem.ConvertPathToInternal(shaderDescriptor.Path);
        }
    }
}
