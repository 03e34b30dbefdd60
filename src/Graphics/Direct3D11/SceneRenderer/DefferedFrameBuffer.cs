/*
 * Builds and owns a deferred-shading G-buffer of four color targets sharing one depth-stencil,
 * then switches it between being drawn into and being read by shaders. The constructor creates
 * every texture and view at one size, builds a multi-target frame buffer and a depth-only frame
 * buffer over the same depth view, and fills a binding table with the read views. A frame pushes a
 * frame buffer with BeginPass or BeginDepthPass, draws, pops it with EndPass, then binds the table
 * with AttachGBuffersForRead for lighting and removes it with DetachGBuffersForRead.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using ShaderResourceView = SharpDX.Direct3D11.ShaderResourceView;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Kept out of COM exposure, so the class is used only from managed code.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DefferedFrameBuffer : ISceneFrameBuffer, IDisposable
    {
        /// <summary>
        /// First shader resource slot of the G-buffer read table; the table covers five consecutive
        /// resources starting here.
        /// </summary>
        private const int readTextureStartSlot = 85;

        /// <summary>
        /// Binds the four color targets and the depth view together for the geometry pass.
        /// </summary>
        private FrameBufferView frameBuffer;

        /// <summary>
        /// Binds only the writable depth view, with no color targets, for depth-only drawing.
        /// </summary>
        private FrameBufferView depthOnlyFrameBuffer;

        // Render targets.
        private RenderTargetWithReadView diffuseRough;

        private RenderTargetWithReadView normalOcc;

        private RenderTargetWithReadView specRefl;

        private RenderTargetWithReadView emissive;

        // Depth stencil and stencil views.
        private DepthStencil2d depthStencil;

        private Texture2dDepthView depthView;

        private Texture2dReadView depthReadView;

        private Texture2dReadView stencilReadView;

        /// <summary>
        /// Depth view that can stay bound for depth testing while depth is also read through
        /// depthReadView.
        /// </summary>
        private Texture2dDepthView readOnlyDepthView;

        // Resource table.
        private ResourceBindingTable gbufferReadTable;

        /// <summary>
        /// Each G-buffer property hands out the read view of its render target, for sampling after
        /// the pass has ended.
        /// </summary>
        public Texture2dReadView DiffuseRoughView
        {
            get
            {
                return diffuseRough.ReadView;
            }
        }

        public Texture2dReadView NormalOcclusionView
        {
            get
            {
                return normalOcc.ReadView;
            }
        }

        public Texture2dReadView SpecularReflectionView
        {
            get
            {
                return specRefl.ReadView;
            }
        }

        public Texture2dReadView EmissiveView
        {
            get
            {
                return emissive.ReadView;
            }
        }

        public Texture2dReadView DepthReadView
        {
            get
            {
                return depthReadView;
            }
        }

        public Texture2dReadView StencilReadView
        {
            get
            {
                return stencilReadView;
            }
        }

        public Texture2dDepthView DepthWriteView
        {
            get
            {
                return depthView;
            }
        }

        public Texture2dDepthView ReadonlyDepthView
        {
            get
            {
                return readOnlyDepthView;
            }
        }

        /// <summary>
        /// All targets are created at targetSize, so the depth read view's size stands for the
        /// whole buffer.
        /// </summary>
        public Size2 Size
        {
            get
            {
                return depthReadView.Size;
            }
        }

        public DefferedFrameBuffer(Direct3D11GraphicsDevice graphicsDevice, Size2 targetSize, bool preferHdr)
        {
            // HDR gives 16-bit float channels; otherwise 8-bit normalized channels are used for
            // the diffuse, specular and emissive targets.
            var colorFormat = preferHdr ? Format.R16G16B16A16_Float : Format.R8G8B8A8_UNorm;

            // Create the depth stencil.
            using (var depthTexture = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, colorFormat, false, SeldaVik.Core.Graphics.MsaaSampleCount.One, false))
            {
                // Depth and stencil are read through separate views: R24_UNorm_X8_Typeless exposes
                // the 24-bit depth and X24_Typeless_G8_UInt the 8-bit stencil.
                this.depthStencil = DepthStencil2d.FromTextureReadWrite(depthTexture, graphicsDevice.ResourceFactory.ResourceTracker, TypelessDepthFormat.d24s8);
                this.depthReadView = this.depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
                this.stencilReadView = this.depthStencil.AcquireReadView(Format.X24_Typeless_G8_UInt);
                this.depthView = this.depthStencil.AcquireDepthView();

                this.diffuseRough = RenderTargetWithReadView.FromRenderTarget(depthTexture, false);
            }

            // The normal target is always 16-bit float, whatever preferHdr says.
            using (var normalOccTexture = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, Format.R16G16B16A16_Float, false, SeldaVik.Core.Graphics.MsaaSampleCount.One, false))
            {
                this.normalOcc = RenderTargetWithReadView.FromRenderTarget(normalOccTexture, false);
            }

            using (var specReflTexture = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, colorFormat, false, SeldaVik.Core.Graphics.MsaaSampleCount.One, false))
            {
                this.specRefl = RenderTargetWithReadView.FromRenderTarget(specReflTexture, false);
            }

            using (var emissiveTexture = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, colorFormat, false, SeldaVik.Core.Graphics.MsaaSampleCount.One, false))
            {
                this.emissive = RenderTargetWithReadView.FromRenderTarget(emissiveTexture, false);
            }

            // Create the single main frame buffer.
            this.frameBuffer = FrameBufferView.FromDepthAndRenderViews(this.depthView, new[] { this.diffuseRough.RenderView, this.normalOcc.RenderView, this.specRefl.RenderView, this.emissive.RenderView } );

            // Create the depth-only frame buffer.
            this.depthOnlyFrameBuffer = new FrameBufferView(this.depthView);

            // Create the readonly views.
            this.readOnlyDepthView = this.depthStencil.AcquireReadonlyDepthView();

            // Create the resource table.
            var readTableBuilder = new ResourceBindingTableBuilder().AddShaderResourcesEntry(readTextureStartSlot, 5, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);
            // The builder declares one entry of five shader resources for the pixel and compute
            // stages; the calls below fill entry 0 at positions 0 to 4.
            this.gbufferReadTable = readTableBuilder.Build();
            this.gbufferReadTable.SetShaderResource(0, 0, this.diffuseRough.ReadView.View.NativePointer);
            this.gbufferReadTable.SetShaderResource(0, 1, this.normalOcc.ReadView.View.NativePointer);
            this.gbufferReadTable.SetShaderResource(0, 2, this.specRefl.ReadView.View.NativePointer);
            this.gbufferReadTable.SetShaderResource(0, 3, this.emissive.ReadView.View.NativePointer);
            // Position 4 holds depth, so shaders see diffuse, normal, specular, emissive and depth
            // in that order.
            this.gbufferReadTable.SetShaderResource(0, 4, this.depthReadView.View.NativePointer);
        }

        /// <summary>
        /// Every call must be matched by EndPass, which pops the frame buffer pushed here.
        /// </summary>
        public void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(this.frameBuffer);

            // Clear buffers.
            if (clearColor != null)
            {
                // The same color clears all four targets, the normal target included; a null color
                // leaves their contents in place.
                var clearColorVal = clearColor.Value;
                graphicsContext.ClearRenderTarget(diffuseRough.RenderView, ref clearColorVal);
                graphicsContext.ClearRenderTarget(normalOcc.RenderView, ref clearColorVal);
                graphicsContext.ClearRenderTarget(specRefl.RenderView, ref clearColorVal);
                graphicsContext.ClearRenderTarget(emissive.RenderView, ref clearColorVal);
            }
            // Depth is cleared with stencil value 0; a null depth value skips clearing depth.
            if (clearDepthValue != null)
                graphicsContext.ClearDepth(this.depthView, clearDepthValue.Value, 0);
        }

        /// <summary>
        /// Draws into depth only, for example to fill depth before the full pass; it also needs a
        /// matching EndPass.
        /// </summary>
        public void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(this.depthOnlyFrameBuffer);
            if (clearDepthValue != null)
                graphicsContext.ClearDepth(this.depthView, clearDepthValue.Value, 0);
        }

        public void EndPass(Direct3D11GraphicsContext graphicsContext)
        {
            // Restores whichever frame buffer was active before the matching BeginPass or
            // BeginDepthPass.
            graphicsContext.PopFrameBuffer();
        }

        /// <summary>
        /// Call after EndPass, because Direct3D 11 does not allow a texture to be bound as a render
        /// target and a shader resource at the same time.
        /// </summary>
        public void AttachGBuffersForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTable(ref this.gbufferReadTable);
        }

        /// <summary>
        /// Must be called before the next BeginPass so the G-buffer textures are free to be written
        /// again.
        /// </summary>
        public void DetachGBuffersForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachTable(ref this.gbufferReadTable);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.depthView);
            Utilities.SafeDispose(ref this.depthReadView);
            Utilities.SafeDispose(ref this.depthStencil);
            Utilities.SafeDispose(ref this.readOnlyDepthView);
            Utilities.SafeDispose(ref this.stencilReadView);

            Utilities.SafeDispose(ref this.diffuseRough);
            Utilities.SafeDispose(ref this.normalOcc);
            Utilities.SafeDispose(ref this.specRefl);
            Utilities.SafeDispose(ref this.emissive);
            
            // The binding table holds native pointers to the read views and is released after the
            // targets.
            Utilities.SafeDispose(ref this.gbufferReadTable);
        }
    }
}
