/*
 * Turns a texture into a two-color pass/fail image on the GPU. Apply first prepares the single
 * ThresholdEffect with the reference channel, comparison mode, reference value and both colors. It
 * then enqueues the effect's Apply as a render command and returns the effect's read view at once.
 * The view's contents are written when the command encoder runs the queued command, so Prepare
 * must come before the enqueue.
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
    public class Threshold : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ThresholdEffect effect;

        public Threshold(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            effect = new ThresholdEffect(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.threshold", "Threshold", "Direct3D11", SubCategory = "Compositing",
          Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView Apply(
            [Default(true)] bool enabled,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView input,
            ThresholdShaders.ReferenceChannel referenceChannel,
            ThresholdShaders.ThresholdMode mode,
            float referenceValue,
            [Default(1.0f, 1.0f, 1.0f, 1.0f)] SharpDX.Color4 passColor,
            [Default(0.0f, 0.0f, 0.0f, 1.0f)] SharpDX.Color4 failColor)
        {

            if (input == null)
                return null;

            // When disabled, the input texture itself is returned and no command is queued.
            if (!enabled)
                return input;

            // Prepare runs now on the calling path, so the queued command works with this call's
            // settings. The default colors make passing pixels opaque white and failing ones
            // opaque black.
            effect.Prepare(input, referenceChannel,
                mode, referenceValue, passColor, failColor);

            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Threashold", effect.Apply);

            // The view is taken from the effect after enqueuing. Its contents are produced only
            // when the queued command executes.
            return effect.ReadView;


        }

        public void Dispose()
        {
            effect.Dispose();
        }
    }
}
