using System;
using System.Collections.Concurrent;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using Core = SeldaVik.Core;
using SharpDX.DXGI;
 
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    /// <summary>
    /// Simple frame buffer used for direct-base shading.
    /// </summary>
    public class ForwardFrameBuffer : IDisposable
    {
        /// <summary>
        /// Three views over the same targets: color with depth, depth only, and color only.
        /// </summary>
        private FrameBufferView frameBuffer;
        private FrameBufferView noDepthFrameBuffer;
        private FrameBufferView depthOnlyFrameBuffer;
 
        private RenderTarget2d renderTargetMsaa;
        private RenderTarget2d renderTarget;
 
        private Texture2dRenderView renderView;
        private Texture2dReadView readView;
 
        private DepthStencil2d depthStencil;
        private Texture2dDepthView depthView;
        private Texture2dReadView depthReadView;
        private Texture2dReadView stencilReadView;
        private Texture2dDepthView readOnlyDepthView;
 
        private Texture2dUnorderedView writeView;
 
        /// <summary>
        /// Gets a reference to the read view of this frame buffer.
        /// </summary>
        public Texture2dReadView ReadView
        {
            get{ return this.readView; ;}
        }
 
        /// <summary>
        /// Gets a reference of the render view of this frame buffer.
        /// </summary>
        public Texture2dRenderView RenderView
        {
            get { return this.renderView; }
        }
 
        /// <summary>
        /// Gets a write view to this buffer.
        /// </summary>
        public Texture2dUnorderedView WriteView
        {
            get { return this.writeView; }
        }
 
        /// <summary>
        ///  Gets a reference of the depth view of this frame buffer.
        /// </summary>
        public Texture2dDepthView DepthView
        {
            get { return this.depthView; }
        }
 
        /// <summary>
        /// Gets a reference of the depth read view of this frame buffer.
        /// </summary>
        public Texture2dReadView DepthReadView
        {
            get { return this.depthReadView; }
        }
 
        /// <summary>
        /// Gets a reference of the stencil read view of this frame buffer.
        /// </summary>
        public Texture2dReadView StencilReadView
        {
            get { return this.stencilReadView; }
        }
 
        /// <summary>
        /// Gets a readonly depth view.
        /// </summary>
        public Texture2dDepthView ReadonlyDepthView
        {
            get { return this.readOnlyDepthView; }
        }
 
        /// <summary>
        /// Gets the size of the frame buffer.
        /// </summary>
        public Size2 Size { get{ return this.renderTarget.Size;}}
 
        /// <summary>
        /// Gets the format of the frame buffer.
        /// </summary>
        public Format Format { get { return this.renderTarget.Format; }}
 
        /// <summary>
        /// Gets the MSAA sample count.
        /// </summary>
        public Core.Graphics.MsaaSampleCount SampleCount { get; private set; }
 
        /// <summary>
        /// Initializes a new simple frame buffer.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device</param>
        /// <param name="targetSize">Target frame buffer size</param>
        /// <param name="sampleCount">MSAA sample count</param>
        /// <param name="allowDepthRead">Whether to allocate the depth buffer shader-readable</param>
        /// <param name="format">Frame buffer pixel format</param>
        public ForwardFrameBuffer(Direct3D11GraphicsDevice graphicsDevice, Size2 targetSize, Core.Graphics.MsaaSampleCount sampleCount, bool allowDepthRead, SharpDX.DXGI.Format format)
        {
            // With more than one sample, drawing goes to the multisampled target and reads come
            // from a single-sample resolve target, filled in EndPass.
            if (sampleCount > Core.Graphics.MsaaSampleCount.One)
            {
                this.renderTargetMsaa = RenderTarget2d.WithMsaa(graphicsDevice, targetSize, sampleCount, format);
                this.renderTarget = RenderTarget2d.MsaaResolveTarget(renderTargetMsaa, graphicsDevice.ResourceFactory.ResourceTracker);
                this.renderView = this.renderTargetMsaa.AcquireRenderView();
                this.readView = this.renderTarget.AcquireReadView();
 
                if (allowDepthRead)
                {
                    // Depth is created to match the multisampled target, so its read view is
                    // multisampled as well.
                    this.depthStencil = DepthStencil2d.FromTextureReadWrite(renderTargetMsaa, graphicsDevice.ResourceFactory.ResourceTracker);
                    this.depthReadView = this.depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
                }
                else
                {
                    //no readview creatable
                    this.depthStencil = DepthStencil2d.FromTextureWriteOnly(renderTargetMsaa, graphicsDevice.ResourceFactory.ResourceTracker);
                }
 
                // Multisampled setup offers no unordered write view and no stencil read view;
                // those properties return null.
                this.depthView = this.depthStencil.AcquireDepthView();
                this.readOnlyDepthView = this.depthStencil.AcquireReadonlyDepthView();
            }
            else
            {
                //only render target constellation
                this.renderTarget = RenderTarget2d.SingleMip(graphicsDevice, targetSize, format, true);
                this.renderView = this.renderTarget.AcquireRenderView();
                this.readView = this.renderTarget.AcquireReadView();
                // Unordered writes are only possible on the single-sample target.
                this.writeView = this.renderTarget.AcquireUnorderedView();
 
                if (allowDepthRead)
                {
                    this.depthStencil = DepthStencil2d.FromTextureReadWrite(renderTarget, graphicsDevice.ResourceFactory.ResourceTracker);
                    // The depth read view uses the 24-bit depth part; the stencil view below reads
                    // the 8-bit stencil part of the same buffer.
                    this.depthReadView = this.depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
                }
                else
                {
                    //only write-configuration
                    this.depthStencil = DepthStencil2d.FromTextureWriteOnly(renderTarget, graphicsDevice.ResourceFactory.ResourceTracker);
                }
 
                this.depthView = this.depthStencil.AcquireDepthView();
 
                // A read-only depth view exists here only with depth read enabled, whereas the
                // multisampled path always creates one.
                if (allowDepthRead)
                {
                    this.stencilReadView = this.depthStencil.AcquireReadView(Format.X24_Typeless_G8_UInt);
                    this.readOnlyDepthView = this.depthStencil.AcquireReadonlyDepthView();
                }
            }
 
            this.frameBuffer = FrameBufferView.FromDepthAndRenderViews(this.depthView, renderView);
            this.depthOnlyFrameBuffer = new FrameBufferView(this.depthView);
            this.noDepthFrameBuffer = new FrameBufferView(this.renderView);
 
            this.SampleCount = sampleCount;
        }
 
        /// <summary>
        /// Starts rendering the a pass
        /// </summary>
        /// <param name="graphicsContext">Graphics context to use</param>
        /// <param name="clearColor">Clear color to use, <c>null</c> to skip clearing</param>
        /// <param name="clearDepthValue">Clear value to use, <c>null to skip clearing</c></param>
        public void BeginPass(Direct3D11GraphicsContext graphicsContext, Nullable<Color4> clearColor, Nullable<float> clearDepthValue)
        {
            // Pushes the color and depth frame buffer; every BeginPass or BeginDepthPass needs a
            // matching EndPass to pop it.
            graphicsContext.PushFrameBuffer(this.frameBuffer);
            if (clearColor != null)
            {
                Color4 color = clearColor.Value;
                graphicsContext.ClearRenderTarget(this.renderView, ref color);
            }
            // A null value skips clearing, so earlier depth is kept.
            if (clearDepthValue != null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }
 
        public void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, Nullable<float> clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(this.depthOnlyFrameBuffer);
            if (clearDepthValue != null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }
 
        /// <summary>
        /// Ends rendering a pass
        /// </summary>
        /// <param name="graphicsContext">Graphics context used</param>
        public void EndPass(Direct3D11GraphicsContext graphicsContext)
        {
            // Resolves after each pass so ReadView holds the latest multisampled image; passes
            // with no color writes still pay for the resolve.
            graphicsContext.PopFrameBuffer();
            if (this.renderTargetMsaa != null)
            {
                graphicsContext.ResolveMultisampledResource(renderTargetMsaa, renderTarget);
            }
        }
 
        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            // Frame buffer views are not disposed here.
            Core.Utilities.SafeDispose(ref this.renderTargetMsaa);
            Core.Utilities.SafeDispose(ref this.renderTarget);
 
            Core.Utilities.SafeDispose(ref this.renderView);
            Core.Utilities.SafeDispose(ref this.readView);
 
            Core.Utilities.SafeDispose(ref this.depthStencil);
            Core.Utilities.SafeDispose(ref this.depthReadView);
            Core.Utilities.SafeDispose(ref this.depthView);
            Core.Utilities.SafeDispose(ref this.stencilReadView);
            Core.Utilities.SafeDispose(ref this.readOnlyDepthView);
 
            Core.Utilities.SafeDispose(ref this.writeView);
        }
    }
}
