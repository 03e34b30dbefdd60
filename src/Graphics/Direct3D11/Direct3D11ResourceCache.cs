/*
 * Keeps one ResourcePool per kind of transient GPU resource and hands out pooled entries keyed by
 * a description struct, so per-frame render targets, depth buffers, structured buffers and volumes
 * are reused instead of rebuilt. Each pool gets one of the private Create methods as its
 * constructor. A Lock call returns a free entry with an equal description, or builds a new one
 * through that method. Entries stay locked until unlocked, so a second Lock with the same
 * description while the first is still held yields a separate resource.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX.Direct3D11;
using SharpDX.DXGI;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Implements a simple resource-cache for use within a single frame, avoid loops of constructing and destructing
    /// reusable resources
    /// </summary>
    [ComVisible(false)]
    public sealed class Direct3D11ResourceCache : IDisposable
    {
        /// <summary>
        /// Supplies the device and resource factory that every Create method builds on.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        private ResourcePool<RenderTargetWithReadView, RenderTargetDesc> renderTargetCache;

        private ResourcePool<DepthBufferWithReadView, DepthBufferDesc> depthBufferCache;

        private ResourcePool<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc> structuredBufferCache;

        private ResourcePool<ReadWriteRawBuffer, WriteableRawBufferDesc> rawBufferCache;

        private ResourcePool<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> volumeCache;


        public Direct3D11ResourceCache(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.renderTargetCache = new ResourcePool<RenderTargetWithReadView, RenderTargetDesc>(this.CreateRenderTarget);
            this.structuredBufferCache = new ResourcePool<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc>(this.CreateStructuredBuffer);
            this.depthBufferCache = new ResourcePool<DepthBufferWithReadView, DepthBufferDesc>(this.CreateDepthBuffer);
            this.rawBufferCache = new ResourcePool<ReadWriteRawBuffer, WriteableRawBufferDesc>(this.CreateRawBuffer);
            this.volumeCache = new ResourcePool<WriteableVolumeTexturetWithReadView, RenderVolumeDesc>(this.CreateVolume);
        }


        /// <summary>
        /// Chooses the backing texture from WriteMode: RenderTarget and Both get a volume render
        /// target, and any other mode gets a writeable volume that has no render view. Each wrapper
        /// is disposed at the end of its using block, after the bundle has acquired its views; the
        /// returned bundle keeps only the views.
        /// </summary>
        private WriteableVolumeTexturetWithReadView CreateVolume(RenderVolumeDesc desc)
        {
            if (desc.WriteMode == VolumeWriteMode.RenderTarget || desc.WriteMode == VolumeWriteMode.Both)
            {
                using (var rendertarget = this.graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(desc.Size, desc.Format, true))
                    return WriteableVolumeTexturetWithReadView.FromRenderTarget(rendertarget);
            }
            else
            {
                using (var writable = this.graphicsDevice.ResourceFactory.CreateWriteableVolume(desc.Size, desc.Format))
                    return WriteableVolumeTexturetWithReadView.FromWriteableTexture(writable);
            }
        }


        /// <summary>
        /// MipChain selects a full mip chain or a single level. MipChainSliceAccess is forwarded so
        /// that per-mip read and render views are built only when requested. The RenderTarget2d
        /// wrapper is disposed once the bundle has acquired its views.
        /// </summary>
        private RenderTargetWithReadView CreateRenderTarget(RenderTargetDesc desc)
        {
            if (desc.MipChain)
            {
                using (var renderTarget = RenderTarget2d.WithFullMip(this.graphicsDevice, desc.Size, desc.Format, desc.IsComputeVisible))
                    return RenderTargetWithReadView.FromRenderTarget(renderTarget, desc.MipChainSliceAccess);
            }
            else
            {
                using (var renderTarget = RenderTarget2d.SingleMip(this.graphicsDevice, desc.Size, desc.Format, desc.IsComputeVisible))
                    return RenderTargetWithReadView.FromRenderTarget(renderTarget, desc.MipChainSliceAccess);


            }
        }

        /// <summary>
        /// Builds the buffer from ElementCount and ElementSize, then acquires a read view and a
        /// write view with the requested option before the buffer wrapper is disposed.
        /// </summary>
        private ReadWriteStructuredBuffer CreateStructuredBuffer(WriteableStructuredBufferDesc desc)
        {
            using (var buffer = this.graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(desc.ElementCount, desc.ElementSize))
                return new ReadWriteStructuredBuffer(buffer.AcquireReadView(), buffer.AcquireWriteView(desc.WriteViewOption));
        }

        /// <summary>
        /// Creates the stencil in the typeless counterpart of the requested format, so
        /// FromDepthStencil can attach both a depth view and a typed shader read view to it.
        /// </summary>
        private DepthBufferWithReadView CreateDepthBuffer(DepthBufferDesc desc)
        {
            using (var stencil = DepthStencil2d.CreateReadWrite((SharpDX.Direct3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, desc.Size, desc.Format.GetTypelessFormat()))
                return DepthBufferWithReadView.FromDepthStencil(stencil, desc.Format);
        }


        /// <summary>
        /// Unlike the other factories, the raw buffer created here is not disposed:
        /// ReadWriteRawBuffer takes it over and disposes it along with its views.
        /// </summary>
        private ReadWriteRawBuffer CreateRawBuffer(WriteableRawBufferDesc desc)
        {
            return new ReadWriteRawBuffer(this.graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(desc.Size, new RawBufferBinding(desc.ReadFlags, RawBufferWriteMode.UnorderedView)));
        }


        /// <summary>
        /// Locks a render target with the specified description ended with a read-view. Each lock MUST be released through Dispose()
        /// </summary>
        /// <param name="description">The desired render target description</param>
        public ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> LockRenderTarget(RenderTargetDesc description)
        {
            // Reuse needs every field of RenderTargetDesc to match, so a request that differs only
            // in IsComputeVisible gets its own target.
            return this.renderTargetCache.Lock(description);

        }


        /// <summary>
        /// Locks a depth buffer with the specified description ended with a read-view. Each lock MUST be released through Dispose()
        /// </summary>
        /// <param name="description">The desired depth buffer description</param>
        public ResourcePoolEntry<DepthBufferWithReadView, DepthBufferDesc> LockDepthStencil(DepthBufferDesc description)
        {
            return this.depthBufferCache.Lock(description);

        }


        /// <summary>
        /// Locks a structured buffer with the specified description ended with a read-view. Each lock MUST be released through Dispose()
        /// </summary>
        /// <param name="description">The desired structured buffer description</param>
        public ResourcePoolEntry<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc> LockWriteableStructuredBuffer(WriteableStructuredBufferDesc description)
        {
            return this.structuredBufferCache.Lock(description);

        }

        public ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> LockVolume(RenderVolumeDesc description)
        {
            // Reuse needs Size, Format and WriteMode to all match; the returned entry stays locked
            // until its Unlock is called.
            return this.volumeCache.Lock(description);
        }
        /// <summary>
        /// Disposes every pooled resource, including entries that are still locked, so no entry
        /// handed out earlier may be used afterwards.
        /// </summary>
        public void Dispose()
        {
            this.renderTargetCache.Dispose();
            this.structuredBufferCache.Dispose();
            this.depthBufferCache.Dispose();
            this.rawBufferCache.Dispose();
            this.volumeCache.Dispose();
        }
    }

}
