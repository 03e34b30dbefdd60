/*
 * Sprite source for layer rendering: an Enabled flag, an Attach that receives SpriteSinkFlags
 * describing the sink, and Draw into a RenderLayerContext.
 */
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public interface ISpriteSource {
        bool Enabled { get; }

        void Attach( RenderLayerContext layerContext, SpriteSinkFlags sinkFlags );
        void Draw( RenderLayerContext layerContext );
    }
}
