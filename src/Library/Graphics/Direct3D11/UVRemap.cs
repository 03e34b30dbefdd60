/*
 * Remaps a color texture through a UV texture on the GPU. Apply passes the color texture through
 * when disabled or when no UV map is given. Otherwise it prepares the single UVRemapEffect with
 * both textures and two flags, enqueues the effect's Apply as a render command, and returns the
 * effect's read view. That view is filled when the encoder runs the command.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class UVRemap : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UVRemapEffect effect;

        public UVRemap(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            effect = new UVRemapEffect(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.uvremap", "UVRemap", "Direct3D11", SubCategory = "Compositing",
          Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView Apply(
            [Default(true)] bool enabled,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView colorTexture,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView uvTexture,
            bool sizeAsColor = true,
            bool uvMapInPixels = false)
        {

            // Without a color texture there is nothing to return, so the result is null regardless
            // of the other inputs.
            if (colorTexture == null)
                return null;

            if (!enabled)
                return colorTexture;

            // A missing UV map leaves nothing to remap with, so the color texture passes through
            // unchanged.
            if (uvTexture == null)
                return colorTexture;

            // Prepare must precede the enqueue so the queued command uses this call's textures and
            // flags.
            effect.Prepare(colorTexture, uvTexture,
                sizeAsColor,
                uvMapInPixels);

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("UVMap", effect.Apply);

            // The returned view holds the remapped image only after the queued command has run.
            return effect.ReadView;


        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
