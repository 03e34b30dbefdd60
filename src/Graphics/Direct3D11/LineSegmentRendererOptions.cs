/*
 * Renderer-side line options: whether to generate texture coordinates, plus the extrusion geometry
 * shader and the pixel shader.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct LineSegmentRendererOptions {
        public bool GenerateTexCoord;
        public GeometryShaderResource ExtrudeGeometryShader;
        public PixelShaderResource PixelShader;
    }
}
