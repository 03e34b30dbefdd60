/*
 * Node that copies several 2D textures into the slices of a single texture array by drawing each
 * input into its own slice with a blit shader. The array is sized and formatted from the first
 * input and has one slice per input. It is rebuilt on every enabled call, or on the first call
 * when none exists. The shared blit shaders are held from construction until Dispose, while the
 * array and its views are replaced each rebuild.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11.Texture
{
	[ComVisible(false)]
	[ServiceImporter]
	public class ConcatToTextureArray : IDisposable
	{
        private Direct3D11GraphicsDevice graphicsDevice;

        private BlitShaders blitShaders;

        /// <summary>
        /// One render view per array slice, and slice i is the target for input i.
        /// </summary>
        private Texture2dRenderView[] slicesRenderViews;

        private Texture2dRenderView renderView;

        private Texture2dReadView readView;

 

        public ConcatToTextureArray(Direct3D11GraphicsDevice graphicsDevice)

        {

            if (graphicsDevice == null)

            {

                throw new ArgumentNullException("graphicsDevice");

            }

            this.graphicsDevice = graphicsDevice;

            this.blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>(() => new BlitShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

        }

 

        [Metadata("flt.library.collections.direct3d11.concattotexturearray", "ConcatTextureArray", "Direct3d11", SubCategory = "Generic", Author = "jdoe", HeaderKey = "LambdaProcessor")]

        [Operator(false)]

        public Texture2dReadView Do([Default(true)]bool enabled, [Default(true)]bool useFirst, params Texture2dReadView[] input)

        {

            // At least one input is required, because an empty params array makes input[0] throw.
            // A null first input returns null and keeps any earlier array.
            if (input[0] == null)

            {

                return null;

            }

            // When disabled, the previously built array is returned unchanged. The array is built
            // anyway if none exists yet.
            if (enabled || this.readView == null)

            {

                // This releases the previous textures only; the shared blit shaders, which the
                // constructor alone acquires, stay held.
                SeldaVik.Core.Utilities.SafeDisposeAll<Texture2dRenderView>(this.slicesRenderViews);
                SeldaVik.Core.Utilities.SafeDispose<Texture2dRenderView>(ref this.renderView);
                SeldaVik.Core.Utilities.SafeDispose<Texture2dReadView>(ref this.readView);

                Texture2dReadView first = input[0];

                // Every slice takes the first input's size and format. With three inputs of 512 x
                // 512 this gives one 512 x 512 array with three slices.
                using (RenderTarget2d target = this.graphicsDevice.ResourceFactory.CreateRenderTargetArray(first.Size, input.Length, first.Format, true))

                {

                    // The read, render and slice views are taken before the render target is
                    // disposed, and only these views are kept.
                    this.readView = target.AcquireReadView();

                    this.renderView = target.AcquireRenderView();

                    this.slicesRenderViews = target.GetIndividualSliceRenderViews();

                };

                Direct3D11GraphicsContext context = this.graphicsDevice.GraphicsContext;

                PipelineState temp = this.blitShaders.BlitTexture();

                context.SetPipelineStateRef(ref temp);

                // PushState is paired with the PopState after the loop, so the caller's render
                // state comes back once all slices are drawn.
                context.PushState(this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Solid2d));

                // With no input layout the three vertices carry no data, so the blit vertex shader
                // has to produce their positions itself.
                context.AttachNullLayout(PrimitiveTopology.TriangleList);

                context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

                int i;

                for (i = 0; i < input.Length; i++)

                {

                    FrameBufferView fb = FrameBufferView.FromRenderViews(new Texture2dRenderView[] { this.slicesRenderViews[i] });

                    // Each slice gets its own frame buffer push and pop, so no draw leaks into
                    // another slice or into the caller's target.
                    context.PushFrameBuffer(fb);

                    context.ResourceBindings.AttachTextureReadView(input[i], 0, ResourceBindingStageFlags.Pixel);

                    context.DrawPoints(3, 0);

                    context.PopFrameBuffer();

                }

                context.PopState();

                // Unbinds slot 0 so that the last input does not stay attached to the pixel stage.
                context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            }

            return this.readView;

        }

		public void Dispose()
        {
	        // The shader collection goes back to the factory, and the array views are released as
	        // in a rebuild.
	        this.graphicsDevice.ShaderCollectionFactory.Release(this.blitShaders);
	        SeldaVik.Core.Utilities.SafeDisposeAll<Texture2dRenderView>(this.slicesRenderViews);
	        SeldaVik.Core.Utilities.SafeDispose<Texture2dRenderView>(ref this.renderView);
	        SeldaVik.Core.Utilities.SafeDispose<Texture2dReadView>(ref this.readView);
        }
    }

}
