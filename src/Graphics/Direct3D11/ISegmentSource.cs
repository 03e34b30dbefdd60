/*
 * Line segment source for layer rendering. It reports Enabled and its Options, Attach receives the
 * renderer options by ref so it can read or change them, and Draw renders into the layer.
 */
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface ISegmentSource {
        bool Enabled { get; }

        LineSegmentSourceOptions Options { get; }
        void Attach( RenderLayerContext layerContext, ref LineSegmentRendererOptions options );
        void Draw( RenderLayerContext layerContext );
    }
}
