/*
 * Describes an optional tessellation stage: when Enabled it supplies a primitive topology plus
 * hull and domain shaders, is set up and cleaned against a graphics context, and is applied once
 * per render index.
 */
using SharpDX.Direct3D;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false)] // not visible to COM components
    public interface IDirect3D11Tesselator
    {
        bool Enabled { get; }
        PrimitiveTopology Topology { get; }

        HullShaderResource HullShader { get; }
        DomainShaderResource DomainShader { get; }
        void Setup(Direct3D11GraphicsContext graphicsContext);
        void Clean(Direct3D11GraphicsContext graphicsContext);


        void Apply(Direct3D11GraphicsContext graphicsContext, int renderIndex);
    }
}
