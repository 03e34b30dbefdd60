/*
 * Describes one render layer: a name, an action that takes the layer context, and a flag that
 * decides how RenderAll issues it. Group items run at once inside a named encoder group; command
 * items are queued as RenderLayerCommand.
 */
using System;
using System.Runtime.CompilerServices;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public struct RenderLayerItem
    {
        public string Name;
        public bool IsGroup;
        public Action<RenderLayerContext> RenderAction;

        public static RenderLayerItem Group(string name, Action<RenderLayerContext> renderAction)
        {
            return new RenderLayerItem()
            {
                Name = name,
                IsGroup = true,
                RenderAction = renderAction,
            };
        }

        public static RenderLayerItem Command(string name, Action<RenderLayerContext> renderAction)
        {
            return new RenderLayerItem()
            {
                Name = name,
                IsGroup = false,
                RenderAction = renderAction,
            };
        }
    }
}
