/*
 * Turns shader descriptors into Direct3D 11 shader resources, and splits length-prefixed
 * multi-part shader data. Byte code always comes from the injected builder, and GetShaderResource
 * picks the resource kind from the descriptor's shader type. With hot reload enabled, each created
 * resource gets a file watcher whose change events only push a rebuild onto replaceShaderActions.
 * The queued rebuilds and shader swaps are released through Flush, so the caller decides when
 * shaders change.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.IO;
    using SharpDX;
    using D3D = SharpDX.Direct3D11;

    [ComVisible(false)]
    public class MultiPartShaderReader
    {
        /// <summary>
        /// Splits data made of parts that each start with their length as a 32-bit integer.
        /// </summary>
        public static System.Collections.Generic.List<byte[]> Split(byte[] data)
        {
            var parts = new System.Collections.Generic.List<byte[]>();
            int position = 0;
            // Each pass reads a 4-byte length in machine byte order and copies that many bytes.
            // For example, a 9-byte array holding a length of 3, three data bytes and two spare
            // bytes yields one 3-byte part. The two trailing bytes are fewer than a length prefix
            // and are ignored.
            while (position + sizeof(int) <= data.Length)
            {
                int length = BitConverter.ToInt32(data, position);
                position += sizeof(int);
                // A negative length, or one that runs past the end, stops the split with an
                // exception instead of returning the parts read so far.
                if (length < 0 || length > data.Length - position)
                    throw new System.IO.InvalidDataException("Shader part length exceeds the data.");

                var part = new byte[length];
                Array.Copy(data, position, part, 0, length);
                parts.Add(part);
                position += length;
            }
            return parts;
        }
    }

    [ComVisible(false)]
    public class Direct3D11ShaderFactory
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IShaderByteCodeBuilder byteCodeBuilder;
        private bool hotReload;

        /// <summary>
        /// Rebuild actions pushed by the file watchers wait here until Flush is called.
        /// </summary>
        private ActionQueue replaceShaderActions = new ActionQueue();

        public Direct3D11ShaderFactory(Direct3D11GraphicsDevice graphicsDevice, IShaderByteCodeBuilder byteCodeBuilder, bool enableHotReload)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("device");

            if (byteCodeBuilder == null)
                throw new ArgumentNullException("byteCodeBuilder");

            this.graphicsDevice = graphicsDevice;
            this.byteCodeBuilder = byteCodeBuilder;
            this.hotReload = enableHotReload;
        }

        /// <summary>
        /// Each call asks the builder again and returns only the raw data of the descriptor's byte
        /// code.
        /// </summary>
        public byte[] GetVertexShaderSignature(ShaderDescriptor shaderDescriptor) 
            => this.byteCodeBuilder.GetByteCode(shaderDescriptor).Data;

        /// <summary>
        /// The result is discarded, so this call matters only for what the builder does while
        /// producing byte code.
        /// </summary>
        public void BuildByteCode(ShaderDescriptor shaderDescriptor)
            => this.byteCodeBuilder.GetByteCode(shaderDescriptor);

        public VertexShaderResource GetVertexShaderWithSignature(ShaderDescriptor shaderDescriptor, out ShaderByteCode vertexSignature)
        {
            // The out byte code is the same value the resource was created from, so callers can
            // build input bindings that match this exact shader.
            vertexSignature = this.byteCodeBuilder.GetByteCode(shaderDescriptor);
            var resource = this.graphicsDevice.ResourceFactory.CreateVertexShader(vertexSignature);
            this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreateVertexShader(bc).Shader); });
            return resource;
        }

        public void Flush() => this.replaceShaderActions.Flush();

        private void AttachFileWatcher(ShaderDescriptor shaderDescriptor, Action<ShaderByteCode> updateAction)
        {
            // Without hot reload nothing is watched and updateAction is never called.
            if (this.hotReload)
            {
                // The watcher is not stored, and its Changed handler captures the descriptor and
                // the update action.
                FileWatcher fileWatcher =
               new FileWatcher(this.byteCodeBuilder.ResolveShaderPath(shaderDescriptor));

                fileWatcher.Changed += (s, a) =>
                {
                    this.replaceShaderActions.Push(() =>
                    {
                        // If rebuilding throws, updateAction is skipped and the resource keeps its
                        // current shader.
                        try
                        {
                            var newByteCode = this.byteCodeBuilder.GetByteCode(shaderDescriptor);
                            updateAction(newByteCode);
                        }
                        catch
                        {
                        }

                    });
                };
            }
        }

        public object GetShaderResource(ShaderDescriptor shaderDescriptor)
        {
            var byteCode = this.byteCodeBuilder.GetByteCode(shaderDescriptor);
            object shaderResource = null;

            // Each branch creates the matching resource type and attaches a watcher. The watcher's
            // update builds a fresh shader from the new byte code and swaps it into the existing
            // resource object, so code holding the resource keeps a usable reference.
            if (shaderDescriptor.ShaderType == ShaderByteCodeType.ComputeShader)
            {
                var resource = this.graphicsDevice.ResourceFactory.CreateComputeShader(byteCode);
                this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreateComputeShader(bc).Shader); });
                var tmp = resource.Shader;
                shaderResource = resource;
            }
            else if (shaderDescriptor.ShaderType == ShaderByteCodeType.VertexShader)
            {
                var resource = this.graphicsDevice.ResourceFactory.CreateVertexShader(byteCode);
                var tmp = resource.Shader;
                shaderResource = resource;
                this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreateVertexShader(bc).Shader); });
            }
            else if (shaderDescriptor.ShaderType == ShaderByteCodeType.PixelShader)
            {
                var resource = this.graphicsDevice.ResourceFactory.CreatePixelShader(byteCode);
                var tmp = resource.Shader;
                shaderResource = resource;
                this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreatePixelShader(bc).Shader); });
            }
            else if (shaderDescriptor.ShaderType == ShaderByteCodeType.DomainShader)
            {
                var resource = this.graphicsDevice.ResourceFactory.CreateDomainShader(byteCode);
                var tmp = resource.Shader;
                shaderResource = resource;
                this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreateDomainShader(bc).Shader); });
            }
            else if (shaderDescriptor.ShaderType == ShaderByteCodeType.HullShader)
            {
                var resource = this.graphicsDevice.ResourceFactory.CreateHullShader(byteCode);
                var tmp = resource.Shader;
                shaderResource = resource;
                this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreateHullShader(bc).Shader); });
            }
            else if (shaderDescriptor.ShaderType == ShaderByteCodeType.GeometryShader)
            {
                var resource = this.graphicsDevice.ResourceFactory.CreateGeometryShader(byteCode);
                var tmp = resource.Shader;
                shaderResource = resource;
                this.AttachFileWatcher(shaderDescriptor, (bc) => { resource.UpdateShader(this.graphicsDevice.ResourceFactory.CreateGeometryShader(bc).Shader); });
            }
            else
            {
                // Any other shader type fails here, after the byte code has already been built.
                throw new Exception("Invalid Shader type");
            }
            return shaderResource;
        }
    }
}
