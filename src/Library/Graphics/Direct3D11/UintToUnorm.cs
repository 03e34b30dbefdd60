/*
 * Converts unsigned-integer textures to normalized formats by copying them into a render target it
 * owns. One render target and read view are kept across calls and rebuilt only when the input's
 * size or format changes. A copy is enqueued on each call. Inputs in unsupported formats produce
 * null, and Dispose releases both resources.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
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
    public class UintToUnorm : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderTarget2d rt;
        private Texture2dReadView readView;
        /// <summary>
        /// The input format the current target was built for. Each new input is compared with it to
        /// decide whether the target must be rebuilt.
        /// </summary>
        private SharpDX.DXGI.Format oldInputFormat;

        public UintToUnorm(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.uintotunorm", "UintToUNorm", "Direct3D11", SubCategory = "Compositing",
          Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView Apply(
            [Default(true)] bool enabled,
            SeldaVik.Graphics.Direct3D11.Texture2dReadView input
            )
        {

            // enabled is checked before null, so a disabled node returns its input even when that
            // input is null.
            if (!enabled)
                return input;

            if (input == null)
                return null;

            if (readView != null)
            {
                // Size is compared against the existing view, which was created with the earlier
                // input's size. A change in size or format disposes both the view and the target
                // so they are rebuilt below.
                if (readView.Size != input.Size || oldInputFormat != input.Format)
                {
                    readView.Dispose();
                    readView = null;
                    rt.Dispose();
                    rt = null;
                }
            }

            if (readView == null)
            {
                // Only three input formats map to an output: R8_UInt goes to R8_UNorm, and both
                // R8G8B8A8_UInt and R32_UInt go to R8G8B8A8_UNorm. Any other format leaves outFmt
                // Unknown, no target is created, and Apply returns null.
                SharpDX.DXGI.Format outFmt = SharpDX.DXGI.Format.Unknown;

                if (input.Format == SharpDX.DXGI.Format.R8_UInt)
                    outFmt = SharpDX.DXGI.Format.R8_UNorm;

                if (input.Format == SharpDX.DXGI.Format.R8G8B8A8_UInt)
                    outFmt = SharpDX.DXGI.Format.R8G8B8A8_UNorm;

                if (input.Format == SharpDX.DXGI.Format.R32_UInt)
                    outFmt = SharpDX.DXGI.Format.R8G8B8A8_UNorm;

                if (outFmt != SharpDX.DXGI.Format.Unknown)
                {
                    rt = graphicsDevice.ResourceFactory.CreateRenderTarget(
                        input.Size, outFmt);

                    readView = rt.AcquireReadView();

                    // Recorded only once a target exists. An unsupported input leaves readView
                    // null, so the next call attempts creation again.
                    oldInputFormat = input.Format;
                }

            }



            if (readView != null)
            {
                // The copy is deferred to the command encoder. The lambda captures this call's
                // input, but it reads the readView field when the command runs.
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Uint to Unorm Copy",
                    (ctx) =>
                    {
                        ctx.Copy(input, readView);
                    });

            }
            return readView;
        }

        public void Dispose()
        {
            // The null checks let Dispose run when no target was ever created. Clearing the fields
            // makes a second Dispose do nothing.
            if (readView != null)
                readView.Dispose();
            readView = null;
            if (rt != null)
                rt.Dispose();
            rt = null;


        }


    }


}
