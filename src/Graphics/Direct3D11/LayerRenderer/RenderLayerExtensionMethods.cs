/*
 * Helpers over a spread of render layer items. One tests whether any item has an action; the other
 * hands every item that has an action to a command encoder.
 */
using System.Runtime.CompilerServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public static class RenderLayerExtensionMethods
    {
        /// <summary>
        /// Returns false for a null or empty spread, or when every item's action is null.
        /// </summary>
        public static bool HasValidElement(this Spread<RenderLayerItem> renderLayers)
        {
            if (renderLayers == null) return false;

            for (int i = 0; i < renderLayers.SliceCount; i++)
            {
                if (renderLayers[i].RenderAction != null)
                    return true;
            }
            return false;
        }

        public static void RenderAll(this Spread<RenderLayerItem> renderLayers, IGraphicsCommandEncoder encoder, RenderLayerContext layerContext)
        {
            if (renderLayers == null)
                return;

            for(int i = 0; i < renderLayers.SliceCount; i++)
            {
                // Taking a ref to the slice avoids copying the struct to read IsGroup.
                ref var item = ref renderLayers.GetSliceRef(i);
                
                if (renderLayers[i].RenderAction != null)
                {
                    // A group runs at once inside a named encoder group, so anything it encodes is
                    // nested under that name. A plain command is wrapped and queued to run later
                    // with the same layer context.
                    if (item.IsGroup)
                    {
                        encoder.PushGroupNameOnly(item.Name);
                        item.RenderAction(layerContext);
                        encoder.PopGroup();
                    }
                    else
                    {
                        RenderLayerCommand cmd = new RenderLayerCommand() { layerContext = layerContext, item = renderLayers[i] };
                        encoder.PushBaseCommand(cmd);
                    }
                }
            }
        }
    }
}
