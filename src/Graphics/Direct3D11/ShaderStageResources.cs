using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Shader resource type associated with a D3D domain shader stage
    /// </summary>
    [ComVisible(false)]
    public sealed class DomainShaderResource : ShaderResource<DomainShader>
    {
        /// <summary>
        /// Constructors are internal, so only code in this assembly can wrap a domain shader; the
        /// base class holds the shader together with the tracker.
        /// </summary>
        internal DomainShaderResource(DomainShader shader, ResourceTracker resourceTracker)
            : base(shader, resourceTracker)
        { }
    }

    /// <summary>
    /// Shader resource type associated with a D3D hull shader stage
    /// </summary>
    [ComVisible(false)]
    public sealed class HullShaderResource : ShaderResource<HullShader>
    {
        /// <summary>
        /// Internal like the other stage wrappers; the tracker passed here goes straight to the
        /// base class.
        /// </summary>
        internal HullShaderResource(HullShader shader, ResourceTracker resourceTracker)
            : base(shader, resourceTracker)
        { }
    }

    /// <summary>
    /// Shader resource type associated with a D3D geometry shader stage
    /// </summary>
    [ComVisible(false)]
    public sealed class GeometryShaderResource : ShaderResource<GeometryShader>
    {
        /// <summary>
        /// Same pattern as the other stages: only this assembly creates these wrappers.
        /// </summary>
        internal GeometryShaderResource(GeometryShader shader, ResourceTracker resourceTracker)
            : base(shader, resourceTracker)
        { }
    }

    /// <summary>
    /// Shader resource type associated with a D3D pixel shader stage
    /// </summary>
    [ComVisible(false)]
    public sealed class PixelShaderResource : ShaderResource<PixelShader>
    {
        /// <summary>
        /// Pixel shader wrappers are what the shader collections store in their descriptor-tagged
        /// fields and hand to PipelineState.VSPS.
        /// </summary>
        internal PixelShaderResource(PixelShader shader, ResourceTracker resourceTracker)
            : base(shader, resourceTracker)
        {}
    }
}
