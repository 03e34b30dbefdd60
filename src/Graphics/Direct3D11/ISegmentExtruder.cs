/*
 * Provides the geometry shader for extruding line segments based on renderer and source options
 * passed by ref, and binds to a graphics context through Attach and Detach.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface ISegmentExtruder {
        GeometryShaderResource GetShader( ref LineSegmentRendererOptions rendererOptions, ref LineSegmentSourceOptions sourceOptions );
        void Attach( Direct3D11GraphicsContext graphicsContext );
        void Detach( Direct3D11GraphicsContext graphicsContext );

    }
}
