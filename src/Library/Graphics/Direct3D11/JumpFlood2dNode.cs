/*
 * Exposes the JumpFlood algorithm as a 2D distance-field operator. Apply forwards the input
 * texture and its settings to one JumpFlood instance on the device's graphics context and returns
 * the resulting texture. The instance is created in the constructor, reused on every call and
 * released in Dispose.
 */
using System;

using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class JumpFlood2dNode : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        JumpFlood effect = null;

        public JumpFlood2dNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;

            this.effect = new JumpFlood(graphicsDevice);
        }
        [Metadata("flt.library.graphics.direct3d11.generators.sdfjumpflood", "DistanceField", "Direct3D11", SubCategory = "JumpFlood", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply([Default(true)]bool enabled,
                                                 JumpFlood.Mode mode,
                                                 [Default(true)]bool invert,
                                                 [Default(0.5f)]float referenceValue,
                                                 [Default(true)]bool enableDiagonals,
                                                 [Default(1f)]float scale,
                                                 Texture2dReadView input)
        {
            // When disabled, or when there is no input, the node returns null rather than passing
            // the input through.
            if (enabled && input != null)
            {
                // Mode, invert, reference value, diagonal flag and scale are forwarded unchanged;
                // this node does no validation of their ranges.
                return this.effect.Apply(graphicsDevice.GraphicsContext, input, mode, invert, referenceValue, enableDiagonals, scale);
            }
            return null;
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }

    }
}
