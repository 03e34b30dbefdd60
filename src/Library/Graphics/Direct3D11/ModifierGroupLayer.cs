/*
 * Combines several spreads of geometry modifiers into one modifier. Group stores the layers and
 * returns Apply, which runs every spread in array order on the same context, each spread applying
 * its own modifiers in turn.
 */
#region usings
using System;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Library.Graphics.Direct3D11;

#endregion usings

#pragma warning disable 1591

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ModifierGroupLayer
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        public ModifierGroupLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.modifiers.group", "ModifierGroup", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate Group(
            params Spread<GeometryModifierDelegate>[] parentLayers
            )
        {
            this.parentLayers = parentLayers;
            return this.Apply;
        }
        /// <summary>
        /// This field is overwritten on each Group call, and the returned delegate reads it when it
        /// runs, so it uses the latest layers.
        /// </summary>
        Spread<GeometryModifierDelegate>[] parentLayers;
        private void Apply(GeometryModifierContext layerContext)
        {
            for (int i = 0; i < parentLayers.Length; i++)
            {
                parentLayers[i].ApplyAll(layerContext);
            }
        }
    }
}
