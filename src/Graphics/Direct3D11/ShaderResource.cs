/*
 * Wraps a Direct3D 11 shader object and registers it with a ResourceTracker for its lifetime. The
 * typed subclasses fix the shader kind, and UpdateShader lets hot reload swap the wrapped shader
 * while keeping the same wrapper.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core;
    using D3D = SharpDX.Direct3D11;

    [ComVisible(false)]
    public class ShaderResource<TShader> : IDisposable
        where TShader : D3D.DeviceChild
    {
        private readonly ResourceTracker resourceTracker;
        private TShader shader;
        internal TShader Shader => this.shader;

        internal void UpdateShader(TShader shader)
        {
            // Dispose unregisters and releases the old shader first, and the incoming shader is
            // then stored without calling RegisterShader.
            this.Dispose();
            this.shader = shader;
        }

        internal ShaderResource(TShader shader, ResourceTracker resourceTracker)
        {
            this.shader = shader;
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterShader(shader);
        }

        public void Dispose()
        {
            // Unregisters whichever shader is currently held before it is released.
            this.resourceTracker.UnRegisterShader(this.shader);
            Utilities.SafeDispose(ref this.shader);
        }
    }

    [ComVisible(false)]
    public sealed class ComputeShaderResource : ShaderResource<D3D.ComputeShader>
    {
        internal ComputeShaderResource(D3D.ComputeShader shader, ResourceTracker resourceTracker) 
            : base(shader, resourceTracker) { }
    }

    [ComVisible(false)]
    public sealed class VertexShaderResource : ShaderResource<D3D.VertexShader>
    {
        internal VertexShaderResource(D3D.VertexShader shader, ResourceTracker resourceTracker)
            : base(shader, resourceTracker) { }
    }
}
