using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A raw buffer for structured data
    /// </summary>
    [ComVisible(false)]
    public sealed class DynamicRawBuffer : IDisposable
    {
        /// <summary>
        /// Tracks the currently created resource for dumping by the graphics system
        /// </summary>
        private readonly ResourceTracker resourceTracker;

        /// <summary>
        /// The internal vertex buffer
        /// </summary>
        private Buffer buffer;

        /// <summary>
        /// Gets the resource tracker.
        /// </summary>
        /// <value>The resource tracker.</value>
        internal ResourceTracker ResourceTracker { get { return resourceTracker; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicRawBuffer"/> class.
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="resourceTracker">The tracking for created resource</param>
        /// <param name="size">The size of the buffer; must be greater than 0</param>
        /// <param name="binding"></param>
        public DynamicRawBuffer(Device device, ResourceTracker resourceTracker, int size, RawBufferBinding binding)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (size <= 0) throw new ArgumentOutOfRangeException("size", "must be greater than 0");

            // The binding decides which pipeline flags the raw buffer receives; dynamic usage lets
            // the CPU rewrite it.
            var desc = BufferDescriptionUtilities.DefaultRawBuffer(size, binding, ResourceUsage.Dynamic);

            this.resourceTracker = resourceTracker;

            this.buffer = new Buffer(device, desc);
            // Registration follows a successful creation, so the tracker never holds a buffer that
            // failed to construct.
            this.resourceTracker.Register(this.buffer);
        }

        /// <summary>
        /// The underlying native pointer for this instance
        /// </summary>
        /// <value>The native pointer.</value>
        public IntPtr NativePointer { get { return this.buffer.NativePointer; } }

        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="buffer">The raw buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(DynamicRawBuffer buffer)
        {
            return buffer.buffer;
        }
    }

    /// <summary>
    /// A immutable raw buffer for structured data. This is attachable to the graphics pipeline as-is, 
    /// if bind flags are correctly set.
    /// </summary>
    [ComVisible(false)]
    public sealed class ImmutableRawBuffer : IDisposable
    {
        /// <summary>
        /// Tracks the currently created resource for dumping by the graphics system
        /// </summary>
        private readonly ResourceTracker resourceTracker;

        /// <summary>
        /// The internal vertex buffer
        /// </summary>
        private Buffer buffer;

        /// <summary>
        /// Gets the resource tracker.
        /// </summary>
        /// <value>The resource tracker.</value>
        internal ResourceTracker ResourceTracker { get { return resourceTracker; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImmutableRawBuffer"/> class.
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="resourceTracker">The tracking for created resource</param>
        /// <param name="initialData">The initial data to create the buffer with</param>
        /// <param name="size">The size of the buffer; must be greater than 0</param>
        /// <param name="binding">The allowed bindings</param>
        public ImmutableRawBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int size, RawBufferBinding binding)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (size <= 0) throw new ArgumentOutOfRangeException("size", "must be greater than 0");
            if (initialData == IntPtr.Zero) throw new ArgumentException("initialData", "Data must be provided for immutable resources");

            // Immutable usage requires the contents to be provided now; they cannot be written
            // later.
            var desc = BufferDescriptionUtilities.DefaultRawBuffer(size, binding, ResourceUsage.Immutable);

            this.resourceTracker = resourceTracker;
            this.buffer = new Buffer(device, initialData, desc);
            this.resourceTracker.Register(this.buffer);
        }

        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="buffer">The Raw buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(ImmutableRawBuffer buffer)
        {
            return buffer.buffer;
        }
    }

    [ComVisible(false)]
    public static class RawBufferExtensionMethods
    {
        /// <summary>
        /// Gets a shader read view from a dynamic buffer
        /// </summary>
        /// <param name="rawBuffer"></param>
        /// <returns></returns>
        public static RawBufferReadView AcquireReadView(this DynamicRawBuffer rawBuffer)
        {
            // Each call creates a new view that holds its own reference to the buffer, and the
            // caller must dispose it.
            return new RawBufferReadView(rawBuffer, rawBuffer.ResourceTracker);
        }

        /// <summary>
        /// Gets a shader read view from an immutable buffer
        /// </summary>
        /// <param name="rawBuffer"></param>
        /// <returns></returns>
        public static RawBufferReadView AcquireReadView(this ImmutableRawBuffer rawBuffer)
        {
            return new RawBufferReadView(rawBuffer, rawBuffer.ResourceTracker);
        }

        /// <summary>
        /// Gets a shader read view from an writeable buffer
        /// </summary>
        /// <param name="rawBuffer"></param>
        /// <returns></returns>
        public static RawBufferReadView AcquireReadView(this WriteableRawBuffer rawBuffer)
        {
            return new RawBufferReadView(rawBuffer, rawBuffer.ResourceTracker);
        }

        /// <summary>
        /// Gets a UAV from  the writeable buffer
        /// </summary>
        /// <param name="rawBuffer"></param>
        /// <returns></returns>
        public static RawBufferWriteView AcquireWriteView(this WriteableRawBuffer rawBuffer)
        {
            // A write view succeeds only if the binding gave the buffer the unordered-access flag;
            // otherwise validation throws.
            return new RawBufferWriteView(rawBuffer, rawBuffer.ResourceTracker);
        }
    }

    /// <summary>
    /// A shader view of a raw buffer (<see cref="ImmutableRawBuffer"/> or <see cref="DynamicRawBuffer"/>).
    /// </summary>
    [ComVisible(false)]
    public sealed class RawBufferReadView : IDisposable
    {
        /// <summary>
        /// Tracks the currently created resource for dumping by the graphics system
        /// </summary>
        private ResourceTracker resourceTracker;

        /// <summary>
        /// The internal parent buffer
        /// </summary>
        private Buffer parentBuffer;

        /// <summary>
        /// The internal raw shader resource view
        /// </summary>
        private ShaderResourceView view;

        /// <summary>
        /// Validates the buffer for presence of the right flags
        /// </summary>
        /// <param name="buffer"></param>
        private void Validate(Buffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            var desc = buffer.Description;
            // Without the raw-views option, Direct3D rejects a raw shader resource view.
            if (!desc.OptionFlags.HasFlag(ResourceOptionFlags.BufferAllowRawViews)) throw new ArgumentException("buffer", "Buffer is not a raw buffer");
            // A shader resource view also requires the shader-resource bind flag.
            if (!desc.BindFlags.HasFlag(BindFlags.ShaderResource)) throw new ArgumentException("buffer", "Buffer does not have shader resource flag");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RawBufferReadView"/> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        public RawBufferReadView(Buffer buffer, ResourceTracker resourceTracker)
        {
            Validate(buffer);
            // Raw views must use the R32_Typeless format with the Raw flag, and they count
            // elements in 4-byte units; for example, a 64-byte buffer gives 16 elements.
            var desc = new ShaderResourceViewDescription
                           {
                               Format = Format.R32_Typeless,
                               Dimension = ShaderResourceViewDimension.ExtendedBuffer,
                               BufferEx = new ShaderResourceViewDescription.ExtendedBufferResource
                                              {
                                                  FirstElement = 0,
                                                  ElementCount = buffer.Description.SizeInBytes / 4,
                                                  Flags = ShaderResourceViewExtendedBufferFlags.Raw
                                              }
                           };

            this.resourceTracker = resourceTracker;
            // QueryInterface adds a reference, so the view keeps the parent buffer alive; that
            // reference is released in Dispose.
            this.parentBuffer = buffer.QueryInterface<Buffer>();
            this.view = new ShaderResourceView(buffer.Device, buffer, desc);
            // Only the view is registered here; the parent buffer is already tracked by its owner.
            this.resourceTracker.RegisterView(this.view);
        }

        public ShaderResourceView View { get { return view; } }

        /// <summary>
        /// Gets the parent buffer.
        /// </summary>
        /// <value>The parent buffer.</value>
        public Buffer ParentBuffer { get { return parentBuffer; } }

        /// <summary>
        /// Disposals this instance.
        /// </summary>
        public void Dispose()
        {
            // The view is unregistered before release, and the extra parent reference is dropped
            // last.
            this.resourceTracker.UnRegisterView(this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.parentBuffer);
        }
    }

    /// <summary>
    /// A shader unordered accessed view of a raw buffer (<see cref="WriteableRawBuffer"/>).
    /// </summary>
    [ComVisible(false)]
    public sealed class RawBufferWriteView : IDisposable
    {
        /// <summary>
        /// Tracks the currently created resource for dumping by the graphics system
        /// </summary>
        private ResourceTracker resourceTracker;

        /// <summary>
        /// The internal raw shader resource view
        /// </summary>
        private UnorderedAccessView view;

        /// <summary>
        /// Validates the buffer for presense of the right flags
        /// </summary>
        /// <param name="buffer"></param>
        private void Validate(Buffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            var desc = buffer.Description;
            // A raw unordered access view also needs the raw-views option.
            if (!desc.OptionFlags.HasFlag(ResourceOptionFlags.BufferAllowRawViews)) throw new ArgumentException("buffer", "Buffer is not a raw buffer");
            // An unordered access view requires the unordered-access bind flag on the buffer.
            if (!desc.BindFlags.HasFlag(BindFlags.UnorderedAccess)) throw new ArgumentException("buffer", "Buffer does not have unordered access flag");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RawBufferWriteView"/> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="resourceTracker">The resource tracker.</param>
        public RawBufferWriteView(Buffer buffer, ResourceTracker resourceTracker)
        {
            Validate(buffer);
            // As with the read view, the raw flag needs R32_Typeless and 4-byte element counts;
            // for example, 256 bytes give 64 elements.
            var desc = new UnorderedAccessViewDescription
                           {
                               Format = Format.R32_Typeless,
                               Dimension = UnorderedAccessViewDimension.Buffer,
                               Buffer = new UnorderedAccessViewDescription.BufferResource
                                            {
                                                FirstElement = 0,
                                                ElementCount = buffer.Description.SizeInBytes / 4,
                                                Flags = UnorderedAccessViewBufferFlags.Raw
                                            }
                           };

            this.resourceTracker = resourceTracker;
            // Unlike the read view, this view takes no extra reference to the buffer, so the
            // buffer must outlive the view.
            this.view = new UnorderedAccessView(buffer.Device, buffer, desc);
            this.resourceTracker.RegisterView(this.view);
        }

        public UnorderedAccessView View { get { return view; } }

        /// <summary>
        /// Disposals this instance.
        /// </summary>
        public void Dispose()
        {
            this.resourceTracker.UnRegisterView(this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
        }
    }

    /// <summary>
    /// A raw buffer for structured data. Unordered access flags is set, allowing the construction of view to respectively access the buffer.
    /// </summary>
    [ComVisible(false)]
    public sealed class WriteableRawBuffer : IDisposable
    {
        /// <summary>
        /// Tracks the currently created resource for dumping by the graphics system
        /// </summary>
        private readonly ResourceTracker resourceTracker;

        /// <summary>
        /// The internal vertex buffer
        /// </summary>
        private Buffer buffer;

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size { get { return buffer.Description.SizeInBytes; } }

        /// <summary>
        /// Gets the resource tracker.
        /// </summary>
        /// <value>The resource tracker.</value>
        internal ResourceTracker ResourceTracker { get { return resourceTracker; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteableRawBuffer"/> class.
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="resourceTracker">The tracking for created resource</param>
        /// <param name="size">The size of the buffer; must be greater than 0</param>
        /// <param name="binding"></param>
        /// <param name="initialData"></param>
        public WriteableRawBuffer(Device device, ResourceTracker resourceTracker, int size, RawBufferBinding binding, DataStream initialData)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (size <= 0) throw new ArgumentOutOfRangeException("size", "must be greater than 0");

            // Default usage allows GPU writes through an unordered access view, which dynamic or
            // immutable buffers would not allow.
            var desc = BufferDescriptionUtilities.DefaultRawBuffer(size, binding, ResourceUsage.Default);

            this.resourceTracker = resourceTracker;
            // A null stream creates the buffer without initial contents; a non-null stream must
            // hold at least size bytes.
            if (initialData != null)
            {
                this.buffer = new Buffer(device, initialData, desc);
            }
            else
            {
                this.buffer = new Buffer(device, desc);
            }
            this.resourceTracker.Register(this.buffer);
        }

        public void Dispose()
        {
            this.resourceTracker.UnRegister(this.buffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.buffer);
        }

        /// <summary>
        /// Performs implicit conversion to <see cref="Buffer"/>.
        /// </summary>
        /// <param name="buffer">The raw buffer.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Buffer(WriteableRawBuffer buffer)
        {
            return buffer.buffer;
        }
    }
}
