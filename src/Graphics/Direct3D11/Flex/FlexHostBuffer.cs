/*
 * Owns a Flex buffer allocated in host memory and gives typed access to it by mapping. Each read
 * or write maps the buffer, waiting until Flex releases it, copies through a DataStream and unmaps
 * again. The static factories derive the stride from the element type.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
   public class FlexHostBuffer : IFlexBuffer, IDisposable
    {
        int elementCount;
        int stride;
        IntPtr nativePointer;

        public int ElementCount { get { return elementCount; } }
        public int Stride { get { return stride; } }
        public IntPtr NativePointer { get { return nativePointer; } }


        /// <summary>
        /// A zero elementCount or stride passes these checks; only negative values throw.
        /// </summary>
        public FlexHostBuffer(FlexLibrary library, int elementCount, int stride)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (elementCount < 0)
                throw new ArgumentOutOfRangeException("elementCount", "Must be greater than 0");
            if (stride < 0)
                throw new ArgumentOutOfRangeException("stride", "Must be greater than 0");

            this.elementCount = elementCount;
            this.stride = stride;
            nativePointer = FlexImports.NvFlexAllocBuffer(library.LibraryPointer, elementCount, stride, BufferType.Host);
        }


        /// <summary>
        /// elementCount counts elements of T, copied from the start of data to the start of the
        /// buffer.
        /// </summary>
        public void WriteData<T>(T[] data, int elementCount) where T : struct
        {
            Map().WriteRange<T>(data, 0, elementCount);
            Unmap();
        }
        public void WriteData<T>(T[] data) where T : struct
        {
            Map().WriteRange<T>(data);
            Unmap();
        }

        public void ReadData<T>(T[] data) where T : struct
        {
            Map().ReadRange<T>(data, 0, data.Length);
            FlexImports.NvFlexUnmap(nativePointer);
        }
        public void ReadData<T>(T[] data, int count) where T : struct
        {
            Map().ReadRange<T>(data, 0, count);
            FlexImports.NvFlexUnmap(nativePointer);
        }

        /// <summary>
        /// Allocates an array of the buffer's full elementCount and fills it from the mapped
        /// memory.
        /// </summary>
        public T[] ReadData<T>() where T : struct
        {
            T[] data = new T[elementCount];
            ReadData(data);
            return data;
        }

        /// <summary>
        /// Returns the raw mapped pointer; the caller must call Unmap when done.
        /// </summary>
        public IntPtr MapPtr()
        {
            return FlexImports.NvFlexMap(nativePointer, FlexMapFlags.Wait);
        }
        public DataStream Map()
        {
            // The stream spans elementCount * stride bytes and allows both reading and writing.
            // Unmap must follow once the stream is no longer used.
            return new DataStream(FlexImports.NvFlexMap(nativePointer, FlexMapFlags.Wait), elementCount * stride, true, true);
        }
        public void Unmap()
        {
            FlexImports.NvFlexUnmap(nativePointer);
        }


        public static FlexHostBuffer Create<T>(FlexLibrary library, int elementCount) where T : struct
        {
            return new FlexHostBuffer(library, elementCount, Utilities.SizeOf<T>());
        }

        public static FlexHostBuffer CreateWithInitialData<T>(FlexLibrary library, T[] data) where T : struct
        {
            return CreateWithInitialData(library, data, data.Length);
        }
        public static FlexHostBuffer CreateWithInitialData<T>(FlexLibrary library, T[] data, int elementCount) where T : struct
        {
            var buffer = new FlexHostBuffer(library, elementCount, Utilities.SizeOf<T>());
            buffer.WriteData(data, elementCount);
            return buffer;
        }




        public void Dispose()
        {
            // Zeroing the pointer after freeing it makes repeated Dispose calls do nothing.
            if (nativePointer != IntPtr.Zero)
            {
                FlexImports.NvFlexFreeBuffer(nativePointer);
                nativePointer = IntPtr.Zero;
            }
        }

    }
}
