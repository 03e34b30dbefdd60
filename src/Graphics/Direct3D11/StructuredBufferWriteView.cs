/*
 * Wraps a Direct3D 11 unordered access view over a structured buffer so shaders can write to it.
 * Each constructor validates the buffer, records the element range, stride and view option, builds
 * a typeless buffer view description whose flags come from the option, creates the native view and
 * registers it with the given tracker. The first constructor spans the whole buffer, and the
 * second spans a caller-given element range. Dispose unregisters and then releases the view; no
 * separate reference to the parent buffer is held, so the buffer stays with its owner.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Unordered access view on a structured buffer for compute or pixel shader writes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class StructuredBufferWriteView : IDisposable
    {
        /// <summary>
        /// Registration and unregistration of this view both go through this one tracker.
        /// </summary>
        private ResourceTracker resourceTracker;
        private UnorderedAccessView view;
        private int elementCount;
        private int firstElement;
        private int stride;
        /// <summary>
        /// Kept as passed in, so callers can see which native flags, such as a counter, the view
        /// was created with.
        /// </summary>
        private StructuredBufferWriteViewOption viewOption;

        public int ElementCount
        {
            get
            {
                return this.elementCount;
            }
        }

        public int Stride
        {
            get
            {
                return this.stride;
            }
        }

        public int FirstElement
        { 
            get
            {
                return this.firstElement;
            }
        }

        public StructuredBufferWriteViewOption ViewOption
        {
            get
            {
                return this.viewOption;
            }
        }

        /// <summary>
        /// Requires an unordered access binding, which only the writeable buffer here sets.
        /// </summary>
        private void Validate(Buffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            BufferDescription description = buffer.Description;

            // The view descriptions use Format.Unknown, which the device accepts only for
            // structured buffers, so this flag is checked as well as the binding.
            if (!description.OptionFlags.HasFlag(ResourceOptionFlags.BufferStructured))
            {
                throw new ArgumentException("buffer", "Buffer is not a structured buffer");
            }

            if (!description.BindFlags.HasFlag(BindFlags.UnorderedAccess))
            {
                throw new ArgumentException("buffer", "Buffer does not have unordered view flag");
            }
        }

        public StructuredBufferWriteView(Buffer buffer, ResourceTracker resourceTracker, StructuredBufferWriteViewOption viewOption)
        {
            this.Validate(buffer);

            BufferDescription bufferDesc = buffer.Description;

            // Validate has confirmed a structured buffer, which Direct3D always gives a nonzero
            // stride, so the division below has a nonzero divisor; bytes past the last whole
            // element are dropped from the count.
            this.firstElement = 0;
            // Whole-buffer element count, e.g. 16000 bytes over a 16-byte stride gives 1000
            // elements.
            this.elementCount = bufferDesc.SizeInBytes / bufferDesc.StructureByteStride;
            this.viewOption = viewOption;
            this.stride = bufferDesc.StructureByteStride;

            // The range is given in elements, not bytes, and Format.Unknown makes the device take
            // the element layout from the buffer's stride.
            UnorderedAccessViewDescription viewDesc = new UnorderedAccessViewDescription
            {
                Format = Format.Unknown,
                Dimension = UnorderedAccessViewDimension.Buffer,
                Buffer = new UnorderedAccessViewDescription.BufferResource
                {
                    ElementCount = this.elementCount,
                    FirstElement = this.firstElement,
                    Flags = viewOption.GetNativeViewFlags(),
                }
            };

            this.resourceTracker = resourceTracker;
            this.view = new UnorderedAccessView(buffer.Device, buffer, viewDesc);

            this.resourceTracker.RegisterView(this.view);
        }

        /// <summary>
        /// The range is not checked here; the device rejects ranges past the buffer end.
        /// </summary>
        public StructuredBufferWriteView(Buffer buffer, ResourceTracker resourceTracker, int firstElement, int elementCount, StructuredBufferWriteViewOption viewOption)
        {
            this.Validate(buffer);

            this.elementCount = elementCount;
            this.firstElement = firstElement;
            this.viewOption = viewOption;
            // Stride is read from the buffer rather than taken from the caller, so it matches the
            // layout the view really uses.
            this.stride = buffer.Description.StructureByteStride;

            UnorderedAccessViewDescription desc = new UnorderedAccessViewDescription()
            {
                Format = Format.Unknown,
                Dimension = UnorderedAccessViewDimension.Buffer,
                Buffer = new UnorderedAccessViewDescription.BufferResource
                {
                    ElementCount = elementCount,
                    FirstElement = firstElement,
                    Flags = viewOption.GetNativeViewFlags(),
                }
            };

            this.resourceTracker = resourceTracker;
            this.view = new UnorderedAccessView(buffer.Device, buffer, desc);

            this.resourceTracker.RegisterView(this.view);
        }

        public UnorderedAccessView View
        {
            get
            {
                return this.view;
            }
        }

        public void Dispose()
        {
            // Unregistering comes before release so the tracker never holds a released view.
            this.resourceTracker.UnRegisterView(this.view);

            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
        }
    }
}
