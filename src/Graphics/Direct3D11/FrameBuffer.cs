/*
 * Builds an off-screen render setup from a FrameBufferDescription. FrameBuffer creates an optional
 * depth-stencil texture and several views of it (writable depth, read-only depth, a shader read
 * view of depth and, where the format has stencil, of stencil). It then creates one render target
 * per listed format and groups these views into three FrameBufferView bindings.
 * FrameBufferDescription holds the size, MSAA count, depth format, compute-visibility flag and
 * target formats, and compares by value. Its resolved variants copy a description with the sample
 * count set to one. Dispose releases the depth views, the depth texture and the render targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using D3DBuffer = SharpDX.Direct3D11.Buffer;
using D3DResource = SharpDX.Direct3D11.Resource;
using Format = SharpDX.DXGI.Format;
using MapFlags = SharpDX.Direct3D11.MapFlags;
using Color4 = SharpDX.Color4;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Owns every depth view, the depth texture and each render target it creates, and releases
    /// them in Dispose.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class FrameBuffer : IDisposable
    {
        private readonly FrameBufferDescription description;

        /// <summary>
        /// These five depth fields stay null when DepthFormat is null. stencilReadView also stays
        /// null when the depth format has no stencil.
        /// </summary>
        private DepthStencil2d depthStencil;
        private Texture2dDepthView depthStencilWriteView;
        private Texture2dReadView depthReadView;
        private Texture2dReadView stencilReadView;
        private Texture2dDepthView readOnlyDepthView;

        /// <summary>
        /// The three bindings reuse the same view objects rather than holding their own copies.
        /// </summary>
        FrameBufferView defaultFrameBuffer;
        FrameBufferView depthOnlyFrameBuffer;
        FrameBufferView readOnlyDepthFrameBuffer;

        /// <summary>
        /// Holds one entry per description format, in the same order.
        /// </summary>
        RenderTargetWithReadView[] renderTargets;
        
        public FrameBufferDescription Description { get { return description; } }

        /// <summary>
        /// Binds every render target together with the writable depth view.
        /// </summary>
        public FrameBufferView WriteFrameBuffer { get { return defaultFrameBuffer; } }
        public FrameBufferView DepthOnlyFrameBuffer { get { return depthOnlyFrameBuffer; } }
        public FrameBufferView ReadOnlyDepthFrameBuffer { get { return readOnlyDepthFrameBuffer; } }

        //Depth stencil
        public Texture2dDepthView DepthStencilWriteView { get { return depthStencilWriteView; } }
        public Texture2dDepthView ReadOnlyDepthStencilView { get { return readOnlyDepthView; } }
        public Texture2dReadView DepthReadView { get { return depthReadView; } }
        public Texture2dReadView StencilReadView { get { return stencilReadView; } }

        //Render targets
        public IReadOnlyList<RenderTargetWithReadView> RenderTargets
        {
            get
            {
                // Returns the array itself, exposed only as a read-only list.
                return renderTargets;
            }
        }


        /// <summary>
        /// Depth views and render targets are created first because the three FrameBufferView
        /// bindings at the end reference both.
        /// </summary>
        public FrameBuffer(Direct3D11GraphicsDevice graphicsDevice, FrameBufferDescription description)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            if (description == null) throw new ArgumentNullException("description");

            this.description = description;

            //Depth stencils
            if (description.DepthFormat != null)
            {
                // Uses the same size and sample count as the render targets, as Direct3D 11
                // requires when depth and color are bound together.
                depthStencil = graphicsDevice.ResourceFactory.CreateDepthStencil(
                    description.RenderSize, description.DepthFormat.Value, description.MsaaSampleCount);

                depthStencilWriteView = depthStencil.AcquireDepthView();
                // The read view uses the shader-side format returned for the depth format, not the
                // depth format itself.
                depthReadView = depthStencil.AcquireReadView((Format)description.DepthFormat.Value.GetShaderViewFormat());
                readOnlyDepthView = depthStencil.AcquireReadonlyDepthView();

                // Only formats that carry stencil get a stencil read view.
                if (this.description.DepthFormat.Value.HasStencil())
                {
                    stencilReadView = depthStencil.AcquireReadView((Format)description.DepthFormat.Value.GetStencilShaderViewFormat());
                }
            }

            //Render targets
            renderTargets = new RenderTargetWithReadView[description.RenderTargetFormats.Count];
            for (int i = 0; i < description.RenderTargetFormats.Count; ++i)
            {
                // The created render target is disposed when this block ends. Only the
                // RenderTargetWithReadView built from it is kept.
                using (var tempRt = graphicsDevice.ResourceFactory.CreateRenderTarget(
                    description.RenderSize, description.RenderTargetFormats[i], false,
                    description.MsaaSampleCount, description.AreRtComputeVisible))
                {
                    renderTargets[i] = RenderTargetWithReadView.FromRenderTarget(tempRt, false);
                }
            }

            // With no depth format, a null depth view is passed here. With zero formats, the
            // render view array is empty.
            defaultFrameBuffer = FrameBufferView.FromDepthAndRenderViews(depthStencilWriteView, renderTargets.Select(r => r.RenderView).ToArray());
            depthOnlyFrameBuffer = FrameBufferView.FromDepthAndRenderViews(depthStencilWriteView);
            // A read-only depth view lets DepthReadView be bound for sampling during the same pass
            // while depth testing still runs.
            readOnlyDepthFrameBuffer = FrameBufferView.FromDepthAndRenderViews(readOnlyDepthView, renderTargets.Select(r => r.RenderView).ToArray());
        }


        /// <summary>
        /// Clears through the writable view, so depth and stencil are both reset.
        /// </summary>
        public void ClearDepth(Direct3D11GraphicsContext graphicsContext, float depthValue, byte stencilValue)
        {
            graphicsContext.ClearDepth(depthStencilWriteView, depthValue, stencilValue);
        }


        /// <summary>
        /// Applies the same color to every target. With zero targets it does nothing.
        /// </summary>
        public void ClearTargets(Direct3D11GraphicsContext graphicsContext, Color4 color)
        {
            for (int i = 0; i < renderTargets.Length; ++i)
            {
                graphicsContext.ClearRenderTarget(renderTargets[i].RenderView, color);
            }
        }


        public void Dispose()
        {
            //Depth
            Utilities.SafeDispose(ref depthStencilWriteView);
            Utilities.SafeDispose(ref depthReadView);
            Utilities.SafeDispose(ref depthStencil);
            Utilities.SafeDispose(ref stencilReadView);
            Utilities.SafeDispose(ref readOnlyDepthView);

            //Render targets
            Utilities.SafeDisposeAll(renderTargets);
        }
    }

    /// <summary>
    /// Has no setters; every value is fixed at construction.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class FrameBufferDescription
    {
        /// <summary>
        /// Eight is the Direct3D 11 limit on simultaneously bound render targets. Only the params
        /// constructor checks it.
        /// </summary>
        private const int MaxRenderTargets = 8;

        private Size2 renderSize;
        private MsaaSampleCount msaaSampleCount;
        /// <summary>
        /// Null means the frame buffer has no depth-stencil at all.
        /// </summary>
        private DepthFormat? depthFormat;
        private bool areRtComputeVisible;

        /// <summary>
        /// Order matters: IsSame and GetHashCode compare formats position by position.
        /// </summary>
        private Format[] renderTargetFormats;

        public Size2 RenderSize { get { return renderSize; } }
        public MsaaSampleCount MsaaSampleCount { get { return msaaSampleCount; } }
        public DepthFormat? DepthFormat { get { return depthFormat; } }
        public bool AreRtComputeVisible { get { return areRtComputeVisible; } }

        public IReadOnlyList<Format> RenderTargetFormats { get { return renderTargetFormats; } }

        /// <summary>
        /// Constructor providing all the different formats 
        /// </summary>
        public FrameBufferDescription(Size2 renderSize, MsaaSampleCount msaaSampleCount, DepthFormat? depthFormat, bool rtComputeVisible, params Format[] renderTargetFormats)
        {
            // A call with no formats passes an empty array, which gives a depth-only description.
            // The array is stored as given.
            if (renderTargetFormats.Length > MaxRenderTargets)
                throw new ArgumentException("renderTargetFormats", "renderTargetFormats");

            this.renderSize = renderSize;
            this.msaaSampleCount = msaaSampleCount;

            this.renderTargetFormats = renderTargetFormats;
            this.depthFormat = depthFormat;

            this.areRtComputeVisible = rtComputeVisible;
        }

        /// <summary>
        /// Constructor providing one format for all render targets
        /// </summary>
        public FrameBufferDescription(Size2 renderSize, MsaaSampleCount msaaSampleCount, DepthFormat? depthFormat, int targetCount, bool rtComputeVisible, Format renderTargetFormat)
        {
            this.renderSize = renderSize;
            this.msaaSampleCount = msaaSampleCount;

            renderTargetFormats = new Format[targetCount];
            // For example, targetCount 3 with one format gives three entries of that format. A
            // negative count makes the array creation throw.
            renderTargetFormats.Fill(renderTargetFormat);

            this.depthFormat = depthFormat;

            this.areRtComputeVisible = rtComputeVisible;
        }

        /// <summary>
        /// Compares every field, and compares formats element by element in order, so [A, B] and
        /// [B, A] are not the same. Either argument being null throws.
        /// </summary>
        public static bool IsSame(FrameBufferDescription d1, FrameBufferDescription d2)
        {
            if (d1 == null) throw new ArgumentNullException("d1");
            if (d2 == null) throw new ArgumentNullException("d2");

            // The nullable comparison treats null and null as equal, and null and any value as
            // different.
            if (d1.depthFormat != d2.depthFormat) return false;
            if (d1.msaaSampleCount != d2.msaaSampleCount) return false;

            if (d1.renderSize != d2.renderSize) return false;
            if (d1.areRtComputeVisible != d2.areRtComputeVisible) return false;

            if (d1.renderTargetFormats.Length != d2.renderTargetFormats.Length) return false;
            for (int i = 0; i < d1.renderTargetFormats.Length; ++i)
            {
                if (d1.renderTargetFormats[i] != d2.renderTargetFormats[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a frambuffer description with the msaa count set to one (no samples would need to be resolved).
        /// </summary>
        public FrameBufferDescription ResolvedBuffer(bool makeRtComputeVisible)
        {
            // Unlike GetMsaaResolvedDescription, this does not throw when the sample count is
            // already one. It also passes the same formats array along.
            return new FrameBufferDescription(this.renderSize, MsaaSampleCount.One, this.depthFormat, makeRtComputeVisible,
                renderTargetFormats);
        }

        public override bool Equals(object obj)
        {
            // A null argument throws from IsSame. An object of another type throws from the cast.
            return IsSame(this, (FrameBufferDescription)obj);
        }

        /// <summary>
        /// The hash code is built from the same values that Equals compares, so equal descriptions
        /// hash alike in dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply by 397 wrap around instead of throwing under
            // checked arithmetic.
            unchecked
            {
                int hash = renderSize.GetHashCode();
                hash = (hash * 397) ^ msaaSampleCount.GetHashCode();
                hash = (hash * 397) ^ depthFormat.GetHashCode();
                hash = (hash * 397) ^ areRtComputeVisible.GetHashCode();
                for (int i = 0; i < renderTargetFormats.Length; ++i)
                {
                    hash = (hash * 397) ^ renderTargetFormats[i].GetHashCode();
                }
                return hash;
            }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public static class FrameBufferExtentionMethods
    {
        /// <summary>
        /// Throws for a description that is already single-sample. ToArray gives the new
        /// description its own formats array.
        /// </summary>
        public static FrameBufferDescription GetMsaaResolvedDescription(this FrameBufferDescription desc, bool makeRtComputeVisible)
        {
            if (desc.MsaaSampleCount == MsaaSampleCount.One) throw new ArgumentException("This frame buffer has no msaa");

            return new FrameBufferDescription(
                desc.RenderSize, MsaaSampleCount.One, desc.DepthFormat, makeRtComputeVisible, 
                desc.RenderTargetFormats.ToArray());
        }
    }

}
