/*
 * Compiles a shader whose includes can be served from in-memory IShaderPart code as well as from
 * files. On success it registers the produced bytecode with the serialization service under the
 * caller's Guid. Assemble attaches the shader's folder and the given parts to the shared include
 * handler, compiles, and turns a failure into a ShaderCompilationException. It attaches a
 * serializer exposing the bytecode bytes only after a successful compile.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Serialization;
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
    public class ShaderPartsAssembler : IShaderPartsAssembler
    {
        private readonly ShaderDataStore dataStore;
        private readonly ShaderPartsIncludeHandler includeHandler;
        private readonly ISerializationService serializationService;

        public ShaderPartsAssembler(ShaderDataStore dataStore, ShaderPartsIncludeHandler includeHandler, ISerializationService serializationService)
        {
            if (dataStore == null)
                throw new ArgumentNullException(nameof(dataStore));
            this.dataStore = dataStore;
            this.includeHandler = includeHandler;
            this.serializationService = serializationService;
        }
        
        /// <summary>
        /// Hands a fixed byte array to the serialization service. LoadBinaryData ignores its input,
        /// so the bytes can be written out through this object but never loaded back into it.
        /// </summary>
        private class WriteOnlyBinarySerializer : IBinarySerializable
        {
            byte[] data;
            public WriteOnlyBinarySerializer(byte[]data) 
            { 
                this.data = data; 
            }
            public byte[] BinaryData
            {
                get { return data; }
            }
            public void LoadBinaryData(byte[] data)
            {
                // doesnt support load (ever)
            }
        }

        /// <inheritdoc />
        public ShaderByteCode Assemble(Guid uniqueId, ShaderDescriptor shaderDescriptor, params IShaderPart[] shaderParts)
        {
            //  make sure that Include("filename") will search at the same location.
            var curDir = dataStore.FileSystem.GetFileEntry(shaderDescriptor.Path).Parent;
            includeHandler.AttachLocalFileSystem(dataStore.FileSystem, curDir.Path);
            // The parts stay attached to the shared handler after Assemble returns and are
            // replaced only by the next AttachParts call.
            includeHandler.AttachParts(shaderParts);

            var result = Utilities.Compile(shaderDescriptor, dataStore.FileSystem, includeHandler.Include);
            if (result.HasErrors || result.Bytecode == null)
            {
                throw new ShaderCompilationException(shaderDescriptor, result.Message);
            }

            var shaderBytecode = new ShaderByteCode(shaderDescriptor.ShaderType, result);

            // Registration comes after the error check, so a failed compile leaves nothing
            // attached under uniqueId.
            serializationService.AttachBinarySerializer(uniqueId, new WriteOnlyBinarySerializer(shaderBytecode.Data));

            return shaderBytecode;
        }
    }
}
