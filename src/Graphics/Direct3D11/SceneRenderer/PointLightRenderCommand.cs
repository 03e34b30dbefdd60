/*
 * Records how point lights are drawn in a deferred renderer, choosing on each Execute among three
 * paths: one full-screen draw, one point primitive per light, or a tiled compute dispatch. The
 * caller sets the public fields before Execute. The state object brackets the two draw paths with
 * Apply and Restore, and MarkPass is called on the ClipRectangle and compute paths.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false)]
    public sealed class PointLightRenderCommand : IGraphicsCommand
    {


        private PipelineState pipelineState;

        /// <summary>
        /// Selects the Execute branch; any value other than None and ClipRectangle takes the
        /// compute path.
        /// </summary>
        public PointLightOptimization Optimization;
        /// <summary>
        /// RenderSize and TextureUnorderedView are read only by the compute path, and LightCount
        /// only by the ClipRectangle path.
        /// </summary>
        public Size2 RenderSize;
        public Texture2dUnorderedView TextureUnorderedView;
        public int LightCount;

        private PipelineState pipelineStateClipQuad;

        private DefferedRenderState state;

        private ComputeShaderResource tileShader;
        private DynamicConstantBuffer tileDataBuffer;

        public PointLightRenderCommand(PipelineState pipelineState, PipelineState pipelineStateClipQuad,
        ComputeShaderResource tileShader, DynamicConstantBuffer tileDataBuffer, DefferedRenderState state)
        {

            this.pipelineState = pipelineState;

            this.pipelineStateClipQuad = pipelineStateClipQuad;
            this.state = state;

            this.tileShader = tileShader;
            this.tileDataBuffer = tileDataBuffer;

        }



        public string Name
        {
            get { return "Point Lights"; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {

            if (Optimization == PointLightOptimization.None)
            {
                state.Apply(graphicsContext);
                graphicsContext.SetPipelineState(pipelineState);
                graphicsContext.DrawPoints(3, 0);

                state.Restore(graphicsContext);
            }
            else if (Optimization == PointLightOptimization.ClipRectangle)
            {
                state.MarkPass();

                state.Apply(graphicsContext);

                graphicsContext.ResourceBindings.AttachConstantBuffer(tileDataBuffer, 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.SetPipelineState(pipelineStateClipQuad);
                // Switching to a point list makes DrawPoints(LightCount, 0) issue one point per
                // light. The topology is set back to a triangle list afterwards for later draws.
                graphicsContext.AttachNullLayout(PrimitiveTopology.PointList);
                graphicsContext.DrawPoints(LightCount, 0);
                state.Restore(graphicsContext);
                graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            }
            else
            {
                graphicsContext.SetComputeState(tileShader);

                graphicsContext.ResourceBindings.AttachConstantBuffer(tileDataBuffer, 0, ResourceBindingStageFlags.Compute);
                // Pushing the null framebuffer leaves no render target bound while the compute
                // shader writes the unordered view; PopFrameBuffer restores the previous target.
                graphicsContext.PushFrameBuffer(FrameBufferView.Null);

                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(TextureUnorderedView, slot: 0);

                // Thread groups of 16x16 cover RenderSize in tiles of that size; the unordered
                // view is detached right after the dispatch.
                graphicsContext.DispatchXY(RenderSize, new Size2(16, 16));

                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);



                graphicsContext.PopFrameBuffer();

                state.MarkPass();
            }
        }

    }
}
