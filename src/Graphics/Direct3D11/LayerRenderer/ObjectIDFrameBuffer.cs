/*
 * Owns the targets of a pass that writes color and a per-pixel object ID at the same time: a color
 * target in the caller's format, an R32_UInt target for the IDs, and a 24-bit depth, 8-bit stencil
 * buffer created against the color target. The constructor acquires every view and builds frame
 * buffer views from them. BeginPass or BeginDepthPass pushes one of these frame buffers onto the
 * graphics context and can clear it. EndPass pops it, so every Begin call needs a matching
 * EndPass.
 */
using System;
using System.Runtime.CompilerServices;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public class ObjectIDFrameBuffer : IDisposable
    {
        /// <summary>
        /// Depth with both the color and ID targets; BeginPass pushes this one.
        /// </summary>
        FrameBufferView frameBuffer;
        /// <summary>
        /// Color and ID targets with no depth attached.
        /// </summary>
        FrameBufferView noDepthFrameBuffer;
        /// <summary>
        /// Depth alone; BeginDepthPass pushes this one.
        /// </summary>
        FrameBufferView depthOnlyFrameBuffer;

        RenderTarget2d colorRenderTarget;
        Texture2dRenderView colorRenderView;
        Texture2dReadView colorReadView;

        RenderTarget2d objectRenderTarget;
        Texture2dRenderView objectRenderView;
        Texture2dReadView objectReadView;

        DepthStencil2d depthStencil;
        Texture2dDepthView depthView;
        Texture2dReadView depthReadView;
        Texture2dReadView stencilReadView;
        Texture2dDepthView readOnlyDepthView;

        public Texture2dReadView ColorReadView
        {
            get { return colorReadView; }
        }

        public Texture2dRenderView ColorRenderView
        {
            get { return colorRenderView; }
        }

        public Texture2dReadView ObjectReadView
        {
            get { return objectReadView; }
        }

        public Texture2dRenderView ObjectRenderView
        {
            get { return objectRenderView; }
        }

        public Texture2dDepthView DepthView
        {
            get { return depthView; }
        }

        /// <summary>
        /// Null unless the constructor was given allowDepthRead true. The same holds for
        /// StencilReadView and ReadonlyDepthView.
        /// </summary>
        public Texture2dReadView DepthReadView
        {
            get { return depthReadView; }
        }

        public Texture2dReadView StencilReadView
        {
            get { return stencilReadView; }
        }

        public Texture2dDepthView ReadonlyDepthView
        {
            get { return readOnlyDepthView; }
        }

        /// <summary>
        /// Size and Format both come from the color target; the ID target is always R32_UInt,
        /// whatever Format reports.
        /// </summary>
        public Size2 Size
        {
            get { return colorRenderTarget.Size; }
        }

        public Format Format
        {
            get { return colorRenderTarget.Format; }
        }

        public ObjectIDFrameBuffer(Direct3D11GraphicsDevice graphicsDevice, Size2 targetSize, bool allowDepthRead, Format format)
        {
            // Both targets have one mip level and the same size, so each color pixel has a
            // matching ID pixel.
            colorRenderTarget = RenderTarget2d.SingleMip(graphicsDevice, targetSize, format, false);
            colorRenderView = colorRenderTarget.AcquireRenderView();
            colorReadView = colorRenderTarget.AcquireReadView();

            objectRenderTarget = RenderTarget2d.SingleMip(graphicsDevice, targetSize, Format.R32_UInt, false);
            objectRenderView = objectRenderTarget.AcquireRenderView();
            objectReadView = objectRenderTarget.AcquireReadView();

            // With depth reads allowed, the buffer is created typeless so it can also be read as
            // textures. R24_UNorm_X8_Typeless exposes the 24 depth bits, and X24_Typeless_G8_UInt
            // further down exposes the 8 stencil bits.
            if (allowDepthRead)
            {
                depthStencil = DepthStencil2d.FromTextureReadWrite(colorRenderTarget, graphicsDevice.ResourceFactory.ResourceTracker, TypelessDepthFormat.d24s8);
                depthReadView = depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
            }
            else
            {
                depthStencil = DepthStencil2d.FromTextureWriteOnly(colorRenderTarget, graphicsDevice.ResourceFactory.ResourceTracker, DepthFormat.d24s8);
            }
            // The writable depth view exists in both cases; the full and depth-only frame buffers
            // both use it.
            depthView = depthStencil.AcquireDepthView();

            if (allowDepthRead)
            {
                stencilReadView = depthStencil.AcquireReadView(Format.X24_Typeless_G8_UInt);
                // A read-only depth view lets the buffer stay bound for depth testing while the
                // read views sample it in the same pass.
                readOnlyDepthView = depthStencil.AcquireReadonlyDepthView();
            }

            frameBuffer = FrameBufferView.FromDepthAndRenderViews(depthView, colorRenderView, objectRenderView);
            depthOnlyFrameBuffer = new FrameBufferView(depthView);
            noDepthFrameBuffer = FrameBufferView.FromRenderViews(colorRenderView, objectRenderView);
        }

        public void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue)
        {
            // The frame buffer is pushed before any clear; EndPass pops it.
            graphicsContext.PushFrameBuffer(frameBuffer);

            // A null clearColor leaves both targets as they are, so a pass can draw over earlier
            // content. When a color is given, the ID target is also cleared, with Color4.Black, so
            // IDs from an earlier pass do not remain.
            if (clearColor.HasValue)
            {
                Color4 c = clearColor.Value;
                graphicsContext.ClearRenderTarget(colorRenderView, ref c);
                graphicsContext.ClearRenderTarget(objectRenderView, Color4.Black);
            }
            // Depth is cleared on its own terms. For example, BeginPass(ctx, null, 1f) keeps both
            // targets and resets depth to 1.
            if (clearDepthValue.HasValue)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }

        /// <summary>
        /// Only depth is bound, so draws in this pass write neither color nor IDs.
        /// </summary>
        public void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(depthOnlyFrameBuffer);

            if (clearDepthValue.HasValue)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }

        public void EndPass(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.PopFrameBuffer();
        }

        /// <summary>
        /// Releases the three targets and the views acquired from them.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref depthReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref readOnlyDepthView);
            SeldaVik.Core.Utilities.SafeDispose(ref depthView);
            SeldaVik.Core.Utilities.SafeDispose(ref depthStencil);

            SeldaVik.Core.Utilities.SafeDispose(ref stencilReadView);

            SeldaVik.Core.Utilities.SafeDispose(ref colorRenderView);
            SeldaVik.Core.Utilities.SafeDispose(ref colorReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref colorRenderTarget);

            SeldaVik.Core.Utilities.SafeDispose(ref objectReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref objectRenderTarget);
            SeldaVik.Core.Utilities.SafeDispose(ref objectRenderView);
        }
    }
}
