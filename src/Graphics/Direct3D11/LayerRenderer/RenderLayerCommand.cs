/*
 * Wraps one render layer item as a deferred graphics command. When the encoder runs it, the item's
 * action gets the captured layer context; the graphics context passed to Execute is not used.
 */
using System.Runtime.CompilerServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public struct RenderLayerCommand : IGraphicsCommand
    {
        public RenderLayerContext layerContext;
        public RenderLayerItem item;

        public string Name
        {
            get { return item.Name; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            item.RenderAction(layerContext);
        }
    }
}
