/*
 * Registers Direct3D 11 buffers with Flex so the solver and the graphics pipeline work on the same
 * GPU buffer. FlexD3DWriteableBuffer creates a writeable structured buffer, takes a read view and
 * a write view of it, and registers the buffer through FlexDirect3DBuffer. FlexDirect3DBuffer
 * holds the handle returned by NvFlexRegisterD3DBuffer and unregisters it once on Dispose.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Core;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexD3DWriteableBuffer : IDisposable
    {
        WriteableStructuredBuffer d3dBuffer;
        public StructuredBufferReadView d3dReadView;
        public StructuredBufferWriteView d3dWriteView;
        FlexDirect3DBuffer flexBuffer;

        public StructuredBufferReadView ReadView
        {
            get { return d3dReadView; }
        }

        public StructuredBufferWriteView WriteView
        {
            get { return d3dWriteView; }
        }

        public FlexDirect3DBuffer FlexBuffer
        {
            get { return flexBuffer; }
        }

        public int ElementCount
        {
            // Taken from the read view rather than from the buffer or the constructor argument.
            get { return d3dReadView.ElementCount; }
        }

        public FlexD3DWriteableBuffer(FlexLibrary flexLibrary, Direct3D11GraphicsDevice graphicsDevice, int elementCount, int stride)
        {
            this.d3dBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount, stride);
            this.d3dReadView = d3dBuffer.AcquireReadView();
            this.d3dWriteView = d3dBuffer.AcquireWriteView();
            // Registration happens after both views exist; the element count and stride come back
            // from the buffer itself.
            this.flexBuffer = FlexDirect3DBuffer.FromStructuredBuffer(flexLibrary, d3dBuffer);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref d3dBuffer);
            Utilities.SafeDispose(ref d3dReadView);
            Utilities.SafeDispose(ref d3dWriteView);
            Utilities.SafeDispose(ref flexBuffer);
        }
    }
    public class FlexDirect3DBuffer : IFlexBuffer, IDisposable
    {
        IntPtr nativePointer;

        public IntPtr NativePointer
        {
            get { return nativePointer; }
        }

        public FlexDirect3DBuffer(FlexLibrary library, Buffer buffer, int elementCount, int stride)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            // The returned handle is what NativePointer hands to Flex calls; elementCount and
            // stride tell Flex how the buffer is laid out.
            this.nativePointer = FlexImports.NvFlexRegisterD3DBuffer(library.LibraryPointer, buffer.NativePointer, elementCount, stride);
        }

        public static FlexDirect3DBuffer FromStructuredBufferView(FlexLibrary library, StructuredBufferReadView view)
        {
            // Registers the view's parent buffer, using the view's element count and stride.
            return new FlexDirect3DBuffer(library, view.ParentBuffer, view.ElementCount, view.Stride);
        }

        public static FlexDirect3DBuffer FromStructuredBuffer(FlexLibrary library, WriteableStructuredBuffer buffer)
        {
            return new FlexDirect3DBuffer(library, buffer, buffer.ElementCount, buffer.ElementSize);
        }

        public static FlexDirect3DBuffer FromRawBuffer(FlexLibrary library, Buffer buffer, int elementCount, int stride)
        {
            return new FlexDirect3DBuffer(library, buffer, elementCount, stride);
        }

        public void Dispose()
        {
            // A zero handle marks the buffer as unregistered, so a second Dispose does nothing.
            if (nativePointer != IntPtr.Zero)
            {
                FlexImports.NvFlexUnregisterD3DBuffer(nativePointer);
                nativePointer = IntPtr.Zero;
            }
        }
    }
}
