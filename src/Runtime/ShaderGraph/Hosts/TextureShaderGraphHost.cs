/*
 * Renders a serialized pixel shader graph into a texture on every evaluation and publishes the
 * texture's read view as the node output. Width, height, height-field mode and mip generation
 * arrive as data sinks. Evaluate compares these with the current render target and recreates the
 * target when size, format or mip setup no longer match. It then draws a full-screen triangle with
 * the graph's pixel shader and can build mips. The constructor starts with a 1024 by 768 RGBA8
 * target, so the first Evaluate with the default 1280 by 720 sinks recreates it.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System;

namespace SeldaVik.Runtime.ShaderGraph.Hosts
{
    public class TextureShaderGraphHost : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        PixelShaderGraphData shaderGraphData;

        FullScreenTriangleShaders triShaders;

        IDataSink<int> width;
        IDataSink<int> height;
        IDataSink<bool> asHeightField;
        IDataSink<bool> doMips;

        /// <summary>
        /// Output read view; it is replaced each time the render target is recreated, so consumers
        /// see a new view after a resize or format change.
        /// </summary>
        IDataSource<Texture2dReadView> texture;

        /// <summary>
        /// Frame buffer built around renderView and rebuilt whenever renderView is.
        /// </summary>
        FrameBufferView frameBuffer;
        Texture2dRenderView renderView;

        public TextureShaderGraphHost(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] data)
        {
            this.graphicsDevice = graphicsDevice;
            width = container.CreateDataSink<int>(new PropertyMetadata("Width"), 1280);
            height = container.CreateDataSink<int>(new PropertyMetadata("Height"),720);
            asHeightField = container.CreateDataSink<bool>(new PropertyMetadata("As Height Field"), false);
            doMips = container.CreateDataSink<bool>(new PropertyMetadata("Generate Mips"), false);

            texture = container.CreateDataSource<Texture2dReadView>(new PropertyMetadata("Output"));

            // The views acquired here outlive the using block: they are stored in fields and used
            // after rt itself is disposed.
            using (RenderTarget2d rt = this.graphicsDevice.ResourceFactory.CreateRenderTarget(new SharpDX.Size2(1024,768), SharpDX.DXGI.Format.R8G8B8A8_UNorm, false, MsaaSampleCount.One,false))
            {
                renderView = rt.AcquireRenderView();
                texture.Value = rt.AcquireReadView();
                frameBuffer = FrameBufferView.FromRenderViews(renderView);
            }

            shaderGraphData = PixelShaderGraphData.FromByteArray(this.graphicsDevice, data);
            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Evaluate()
        {
            // Height-field mode renders a single 32-bit float channel; otherwise the target is
            // 8-bit RGBA.
            SharpDX.DXGI.Format f;
            if (asHeightField.Value == true)
            {
                f = SharpDX.DXGI.Format.R32_Float;
            }
            else
            {
                f = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
            }

            if (renderView != null)
            {
                // x is set when the mip setup disagrees with doMips: mips off but the texture has
                // more than one level, or mips on but it has only one.
                bool x = false;
                if (doMips.Value == false)
                {
                    x = renderView.ParentTexture.Description.MipLevels != 1;
                }
                else
                {
                    x = renderView.ParentTexture.Description.MipLevels == 1;
                }

                // For example, changing Width from 1280 to 1920 sets this, and so does turning As
                // Height Field on, since the format then goes from R8G8B8A8_UNorm to R32_Float.
                bool sizeFormatChanged = (renderView.Size.Width != width.Value ||
                    renderView.Size.Height != height.Value) ||
                    renderView.ParentTexture.Description.Format != f;

                if (sizeFormatChanged || x)
                {
                    // Both views are released and renderView is nulled, so the block below
                    // recreates the target with the current settings.
                    texture.Value.Dispose();
                    renderView.Dispose();
                    renderView = null;
                }
            }

            if (renderView == null)
            {
                // Unlike the constructor's target, the mip flag here follows doMips.
                using (RenderTarget2d rt = graphicsDevice.ResourceFactory.CreateRenderTarget(new SharpDX.Size2(width.Value, height.Value), f,doMips.Value, MsaaSampleCount.One, false))
                {
                    renderView = rt.AcquireRenderView();
                    texture.Value = rt.AcquireReadView();
                    frameBuffer = FrameBufferView.FromRenderViews(renderView);
                }
            }

            Direct3D11GraphicsContext context = graphicsDevice.GraphicsContext;
            if (shaderGraphData != null)
            {
                // The frame buffer is pushed only for this draw and popped right after, which
                // restores the context's previous target.
                context.PushFrameBuffer(frameBuffer);
                context.ClearRenderTarget(renderView, Color4.White);

                PipelineState pipelineState = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, shaderGraphData.PixelShader);
                context.SetPipelineStateRef(ref pipelineState);
                shaderGraphData.Attach(context);
                // No input layout or vertex buffer is bound; the three vertices drawn below form a
                // single triangle-list triangle.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                context.DrawPoints(3, 0);

                context.PopFrameBuffer();

                if (doMips.Value == true)
                {
                    // Mips are built after the frame buffer is popped, from the image just
                    // rendered.
                    context.BuildMipChain(texture.Value);
                }
            }
            else
            {
                // Without graph data the target is only cleared, with no draw, to red 1, green 1,
                // blue 0, alpha 0.
                context.ClearRenderTarget(renderView, new Color4(1.0f, 1.0f, 0.0f, 0.0f));
            }
        }

        public void Dispose()
        {
            // Returns the shader collection to the factory it came from, then releases the current
            // views and the graph data.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref renderView);
            texture.Value.DisposeIfNeeded();
            SeldaVik.Core.Utilities.SafeDispose(ref shaderGraphData);
        }
    }
}
