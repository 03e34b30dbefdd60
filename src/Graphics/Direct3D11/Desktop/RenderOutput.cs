/*
 * Draws a texture, or a list of render callbacks, into one frame buffer and render view supplied
 * by its owner. DrawTexture either clears to black, draws the input, or clears when there is no
 * input. The input is drawn with a supplied pipeline or a lazily created blit pipeline, optionally
 * letterboxed to keep its aspect ratio. Every path that pushes the frame buffer and state pops
 * both before returning. The frame buffer, render view and constant buffer are not disposed here;
 * Dispose only releases the shader collection.
 */
using System.Windows.Forms;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.Windows;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using Matrix = SharpDX.Matrix;
using Device = SharpDX.Direct3D11.Device;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
    public class RenderOutput
    {
        #region Fields

        readonly Direct3D11GraphicsDevice graphicsDevice;
        BlitShaders shaders;
        DynamicConstantBuffer constantBuffer;

        Texture2dRenderView renderView;
        FrameBufferView frameBuffer;

        #endregion

        public Texture2dReadView BackgroundTexture { get; set; }

        #region Constructor

        public RenderOutput(
            Direct3D11GraphicsDevice graphicsDevice, 
            FrameBufferView frameBuffer,
            Texture2dRenderView renderView,
            DynamicConstantBuffer constantBuffer)
        {
            this.graphicsDevice = graphicsDevice;

            this.frameBuffer = frameBuffer;
            this.renderView = renderView;
            this.constantBuffer = constantBuffer;          

        }

        #endregion

        #region Methods

        public void DrawTexture(
            Direct3D11GraphicsContext graphicsContext,
            Texture2dReadView inputTextureView,
            PipelineState? pipelineState,
            ref OutputDrawOptions drawOptions)
        {
            // Recorded before any early return, so it reflects the latest input even for blackout
            // or null frames.
            this.BackgroundTexture = inputTextureView;

            if (drawOptions.Blackout)
            {
                graphicsContext.ClearRenderTarget(this.renderView, Color4.Black);
                return;
            }

            if (inputTextureView != null)
            {
                var inputAspect = (float)inputTextureView.Size.Width / inputTextureView.Size.Height;
                var outputAspect = this.frameBuffer.Viewport.Width / this.frameBuffer.Viewport.Height;
                // The aspects are compared exactly. A 1920x1080 input (about 1.78) on a 1280x1024
                // output (1.25) is clipped, and so is any other float difference, however small.
                var shouldApplyClipping = drawOptions.PreserveAspectRatio && inputAspect != outputAspect;

                graphicsContext.PushFrameBuffer(this.frameBuffer);

                if (shouldApplyClipping)
                {
                    // FitRectangle places the input size inside the render view size. The viewport
                    // is narrowed to that rectangle and the target is cleared with ClearColor
                    // first, which happens only when clipping applies.
                    var viewArea = SeldaVik.Core.Maths.AspectRatios.FitRectangle(inputTextureView.Size, this.renderView.Size);

                    graphicsContext.SetViewport(new ViewportF(viewArea));
                    graphicsContext.ClearRenderTarget(this.renderView, drawOptions.ClearColor);
                }

                graphicsContext.PushState(this.graphicsDevice.RenderStates.Default);
                // No vertex buffer is bound, so the three vertices drawn below as one triangle
                // must get their positions from the vertex shader.
                graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

                if (pipelineState.HasValue)
                {
                    graphicsContext.SetPipelineState(pipelineState.Value);
                }
                else
                {                    

                    // Created on the first draw without a pipeline state and reused after that.
                    if (this.shaders == null)
                        this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>(() => new BlitShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

                    graphicsContext.SetPipelineState(this.shaders.GetDisplayPipeline(inputTextureView, true));
                }
                // Luminance is copied into all four components. It is bound, together with the
                // texture and a linear black-border sampler, to slot 0 of the pixel stage.
                graphicsContext.WriteConstantBuffer(this.constantBuffer, new Vector4(drawOptions.Luminance));
                graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachTextureReadView(inputTextureView, 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearBlackBorder), 0, ResourceBindingStageFlags.Pixel);

                graphicsContext.DrawPoints(3,0);

                // Only the texture read view is unbound; the constant buffer and sampler stay
                // attached.
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                graphicsContext.PopFrameBuffer();
                graphicsContext.PopState();

            }
            else if (drawOptions.ClearIfNullTexture)
            {
                graphicsContext.ClearRenderTarget(this.renderView, drawOptions.ClearColor);
            }
            
        }

        public void DrawRenderFunctions(
            Direct3D11GraphicsContext graphicsContext,
            IReadOnlyList<RenderFunction> renderFunctions)
        {
            // With no functions, nothing is pushed or drawn. Each function runs in list order with
            // the frame buffer and default state already pushed.
            if (renderFunctions.Count > 0)
            {
                graphicsContext.PushFrameBuffer(this.frameBuffer);
                graphicsContext.PushState(this.graphicsDevice.RenderStates.Default);

                for (int i = 0; i < renderFunctions.Count; i++)
                    renderFunctions[i](graphicsContext);

                graphicsContext.PopFrameBuffer();
                graphicsContext.PopState();
            }
        }

        #endregion

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
