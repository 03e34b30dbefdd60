/*
 * Supplies a pixel shader for distance-field generation and binds itself to a graphics context
 * through Attach.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Algorithms {
    public interface IPixelDistanceFieldGenerator {
        PixelShaderResource PixelShader { get; }
        void Attach( Direct3D11GraphicsContext graphicsContext );
    }
}
