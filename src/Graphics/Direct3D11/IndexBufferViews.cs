/*
 * Creates a GPU index buffer from caller memory that cannot change after creation, optionally with
 * a raw shader-readable view of the same bytes. The constructor registers the buffer with the
 * shared resource tracker, and Dispose unregisters it before releasing the view and then the
 * buffer. Draw code gets either the plain Buffer or an IndexBufferReadView descriptor built on
 * demand, and the extension method turns that descriptor's index width into the matching DXGI
 * format.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A immutable index buffer that can be attached to the graphics pipeline
    /// </summary>
    [ComVisible(false)]
    public sealed class ImmutableIndexBuffer : IDisposable
    {
        private readonly ResourceTracker resourceTracker;
        private Buffer buffer;
        /// <summary>
        /// Chooses 32-bit (true) or 16-bit (false) indices; the byte size at creation, the
        /// descriptor and GetNativeIndexFormat all follow this flag.
        /// </summary>
        private bool largeIndexFormat;
        private int indicesCount;
        /// <summary>
        /// Stays null unless allowRawViewAccess was true.
        /// </summary>
        private RawBufferReadView view;

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="device"></param>
        /// <param name="resourceTracker"></param>
        /// <param name="initialData"></param>
        /// <param name="indicesCount">Must be greater than 0</param>
        /// <param name="isLargeIndexFormat"></param>
        /// <param name="allowRawViewAccess"></param>
        public ImmutableIndexBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData,
                                    int indicesCount, bool isLargeIndexFormat, bool allowRawViewAccess)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (indicesCount <= 0) throw new ArgumentOutOfRangeException("indicesCount", "must be greater than 0");
            if (initialData == IntPtr.Zero) throw new ArgumentException("initialData", "Data must be provided for immutable resources");

            this.resourceTracker = resourceTracker;
            // Sets the byte size, e.g. 1000 indices take 2000 bytes in 16-bit format and 4000
            // bytes in 32-bit format.
            var indexSize = isLargeIndexFormat ? sizeof(Int32) : sizeof(Int16);
            var desc = new BufferDescription
                                        {
                                            BindFlags = BindFlags.IndexBuffer,
                                            CpuAccessFlags = CpuAccessFlags.None,
                                            OptionFlags = ResourceOptionFlags.None,
                                            SizeInBytes = indexSize * indicesCount,
                                            StructureByteStride = indexSize,
                                            Usage = ResourceUsage.Immutable
                                        };

            // Both flags are needed because RawBufferReadView.Validate throws unless the buffer
            // has BufferAllowRawViews and ShaderResource.
            if (allowRawViewAccess)
            {
                desc.BindFlags |= BindFlags.ShaderResource;
                desc.OptionFlags |= ResourceOptionFlags.BufferAllowRawViews;
            }

            this.indicesCount = indicesCount;
            this.largeIndexFormat = isLargeIndexFormat;
            // Immutable usage means the contents are copied only here, so initialData must point
            // to at least indexSize * indicesCount readable bytes.
            this.buffer = new Buffer(device, initialData, desc);
            this.resourceTracker.Register(this.buffer);

            if (allowRawViewAccess)
            {
                // Built after the buffer exists; the view registers itself with the same tracker
                // and holds its own queried reference to the buffer.
                this.view = new RawBufferReadView(this.buffer, this.resourceTracker);
            }
        }

        public void Dispose()
        {
            // Unregisters first, then disposes the view before the buffer so the view's reference
            // to its parent is released ahead of the buffer itself.
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="indexBuffer">The immutable vertex buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(ImmutableIndexBuffer indexBuffer)
        {
            return indexBuffer.buffer;
        }

        /// <summary>
        /// Performs implicit conversion to low level's <see cref="IndexBufferReadView"/> type.
        /// </summary>
        /// <param name="indexBuffer">The index buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator IndexBufferReadView(ImmutableIndexBuffer indexBuffer)
        {
            // Builds a new descriptor on each conversion that covers the whole buffer from index
            // 0, with the count held on the CPU side; ShaderReadView is null when no raw view was
            // requested, and it stays owned by this instance.
            return new IndexBufferReadView
                       {
                           Buffer = indexBuffer.buffer,
                           LargeIndexFormat = indexBuffer.largeIndexFormat,
                           FirstIndexLocation = 0,
                           IndicesView = new IndexCounterView
                                             {
                                                 IsInGpuBuffer = false,
                                                 IndexCount = indexBuffer.indicesCount
                                             },
                           ShaderReadView = indexBuffer.view
                       };
        }
    }

    [ComVisible(false)]
    public static class IndexBufferReadViewExtensions
    {
        /// <summary>
        /// Gets the native index format.
        /// </summary>
        /// <param name="view"></param>
        /// <returns>Format.</returns>
        public static Format GetNativeIndexFormat(this IndexBufferReadView view)
        {
            // Matches the index size chosen at creation: R32_UInt for 4-byte indices and R16_UInt
            // for 2-byte indices.
            return view.LargeIndexFormat ? Format.R32_UInt : Format.R16_UInt;
        }
    }
}
