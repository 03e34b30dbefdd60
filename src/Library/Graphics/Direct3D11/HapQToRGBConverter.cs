/*
 * Converts HapQ texture data to RGBA by drawing into a render target it owns and reuses. ApplyRGB
 * recreates that target only when the input size changes. It then hands a drawing delegate to the
 * device's command encoder instead of drawing at once, and returns the target's read view. With an
 * alpha texture it uses the RGBS pipeline and binds alpha at slot 1; without one it uses the RGB
 * pipeline.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX.Direct3D;
using SeldaVik.Core.Graphics;
using SharpDX;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class HapQToRGBConverter : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private HapConverterShaders shaders;

        /// <summary>
        /// Kept between calls, recreated when the size changes, and released in Dispose.
        /// </summary>
        private RenderTargetWithReadView renderTarget;

        public HapQToRGBConverter(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new HapConverterShaders(graphicsDevice), SchaderCollectionStorage.Default);
        }

        public Texture2dReadView ApplyRGB(Texture2dReadView inputRGB, Texture2dReadView inputAlpha)
        {
            if (inputRGB == null)
                return null;

            if (renderTarget != null)
            {
                // A size change frees the old target, so the next block creates one of the new
                // size.
                if (inputRGB.Size != renderTarget.RenderView.Size)
                    SeldaVik.Core.Utilities.SafeDispose(ref renderTarget);
            }

            if (renderTarget == null)
            {
                // The temporary render target is disposed at the end of the using block, so only
                // the wrapper in renderTarget is kept.
                using (var target = graphicsDevice.ResourceFactory.CreateRenderTarget(inputRGB.Size, SharpDX.DXGI.Format.R8G8B8A8_UNorm, false, MsaaSampleCount.One, false))
                {
                    renderTarget = RenderTargetWithReadView.FromRenderTarget(target, false);
                }
            }

            // The delegate reads the renderTarget field and the captured views when it runs, not
            // when it is enqueued.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("HapQ to RGB", context =>
            {
                // state
                if (inputAlpha != null)
                {
                    context.SetPipelineState(shaders.GetPipelineState_RGBS());
                    context.ResourceBindings.AttachTextureReadView(inputAlpha, 1, ResourceBindingStageFlags.Pixel);
                }
                else
                {
                    context.SetPipelineState(shaders.GetPipelineState_RGB());
                }

                
                // No vertex buffer is bound, and the draw below issues three vertices, which form
                // one triangle under this topology.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                context.PushFrameBuffer(renderTarget.FrameBuffer);
                
                context.ResourceBindings.AttachTextureReadView(inputRGB, 0, ResourceBindingStageFlags.Pixel);
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);

                context.DrawPoints(3, 0);

                context.PopFrameBuffer();

                // Slot 1 is detached even when no alpha texture was attached.
                context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
            });

            return renderTarget.ReadView;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref renderTarget);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
