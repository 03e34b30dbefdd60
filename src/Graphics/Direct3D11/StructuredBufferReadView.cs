/*
 * Creates a shader resource view over a structured buffer, covering either the whole buffer or a
 * range of elements, and registers it with a ResourceTracker. Both constructors first check that
 * the buffer is structured and bound as a shader resource, then create the view. They take the
 * parent buffer from the view itself rather than keeping the argument. ElementCount and Stride are
 * read back from the view and buffer descriptions. Dispose unregisters the view and releases both
 * the view and that parent-buffer reference.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class StructuredBufferReadView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private ShaderResourceView view;
        /// <summary>
        /// Obtained through the view's ResourceAs, which gets the view's resource as a separate
        /// Buffer object, so Dispose releases it together with the view.
        /// </summary>
        private Buffer parentBuffer;

        /// <summary>
        /// Rejects null buffers and buffers missing BufferStructured or ShaderResource; a shader
        /// resource view over such a buffer could not be read as structured elements.
        /// </summary>
        private void Validate(Buffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            BufferDescription description = buffer.Description;

            if (!description.OptionFlags.HasFlag(ResourceOptionFlags.BufferStructured))
            {
                throw new ArgumentException("buffer", "Buffer is not a structured buffer");
            }

            if (!description.BindFlags.HasFlag(BindFlags.ShaderResource))
            {
                throw new ArgumentException("buffer", "Buffer does not have shader resource flag");
            }
        }

        public Buffer ParentBuffer
        {
            get
            {
                return this.parentBuffer;
            }
        }

        /// <summary>
        /// No view description is passed, so Direct3D derives one from the buffer and the view
        /// spans every element.
        /// </summary>
        public StructuredBufferReadView(Buffer buffer, ResourceTracker resourceTracker)
        { 
            this.Validate(buffer);

            this.resourceTracker = resourceTracker;
            this.view = new ShaderResourceView(buffer.Device, buffer);
            this.parentBuffer = this.view.ResourceAs<Buffer>();

            this.resourceTracker.RegisterView(this.view);
        }

        /// <summary>
        /// Reads the element count back from the view description, so for a ranged view it is the
        /// range length, not the buffer's total.
        /// </summary>
        public int ElementCount
        {
            get
            {
                return this.view.Description.Buffer.ElementCount;
            }
        }

        /// <summary>
        /// The stride comes from the parent buffer, so it is the same for whole and ranged views.
        /// </summary>
        public int Stride
        {
            get
            {
                return this.parentBuffer.Description.StructureByteStride;
            }
        }

        /// <summary>
        /// Format.Unknown is required for structured buffer views, since the element layout comes
        /// from the buffer's stride rather than a format.
        /// </summary>
        public StructuredBufferReadView(Buffer buffer, ResourceTracker resourceTracker, int firstElememt, int elementCount)
        {
            this.Validate(buffer);

            ShaderResourceViewDescription desc = new ShaderResourceViewDescription()
            {
                Format = Format.Unknown, 
                Dimension = ShaderResourceViewDimension.Buffer,
                BufferEx = new ShaderResourceViewDescription.ExtendedBufferResource()
                {
                    ElementCount = elementCount,
                    FirstElement = firstElememt, 
                }
            };

            this.resourceTracker = resourceTracker;
            this.view = new ShaderResourceView(buffer.Device, buffer, desc);
            this.parentBuffer = this.view.ResourceAs<Buffer>();

            this.resourceTracker.RegisterView(this.view);
        }

        public ShaderResourceView View
        {
            get
            {
                return this.view;
            }
        }

        /// <summary>
        /// The view is unregistered before it is disposed, while the field still refers to the
        /// registered object.
        /// </summary>
        public void Dispose()
        {
            this.resourceTracker.UnRegisterView(this.view);

            SeldaVik.Core.Utilities.SafeDispose(ref this.view);
            SeldaVik.Core.Utilities.SafeDispose(ref this.parentBuffer);
        }
    }
}
