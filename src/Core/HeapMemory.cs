/*
 * Owns a block of unmanaged memory from Marshal.AllocHGlobal, with Capacity as the allocated byte
 * count and Size as a separate adjustable length that starts equal to it. Callers write structs at
 * byte offsets with Write or use the raw pointer, and free the block with Dispose. FromByteArray
 * creates a block holding a copy of a managed array.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core
{
    // Native unmanaged memory
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class HeapMemory : IDisposable
    {
        public HeapMemory(int capacity)
        {
            // Zero or negative capacity throws, so a zero-length block is never allocated.
            if (capacity <= 0)
            {
                throw new ArgumentNullException("capacity");
            }

            this.capacity = capacity;
            this.size = capacity;
            this.dataPointer = Marshal.AllocHGlobal(capacity);
        }

        public IntPtr DataPointer 
        { 
            get 
            { 
                // A zero pointer marks the block as freed, so after Dispose this getter throws.
                if (this.dataPointer == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("heap memory");
                }

                return this.dataPointer; 
            } 
        }

        public int Size 
        { 
            get 
            { 
                return size; 
            } 
            set 
            {
                // Only negative values are rejected; Size is not compared with Capacity.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("size", "Must be greater or equal than zero");
                }
                size = value;
            } 
        }

        public void Write<T>(ref T data, int location) where T : struct
        {
            // location is a byte offset from the start of the block: with location 8 and a 4-byte
            // struct, bytes 8 through 11 are written.
            SharpDX.Utilities.Write<T>(dataPointer + location, ref data);
        }

        public int Capacity
        {
            get
            {
                return this.capacity;
            }
        }

        public void Dispose()
        {
            if (this.dataPointer != IntPtr.Zero) 
            {
                Marshal.FreeHGlobal(dataPointer);
                // Clearing the pointer makes a second Dispose do nothing and lets DataPointer
                // detect use after freeing.
                this.dataPointer = IntPtr.Zero;
            }
        }

        public static HeapMemory FromByteArray(byte[] data)
        {
            // An empty array throws here because its length is zero.
            HeapMemory memoryBuffer = new HeapMemory(data.Length);
            Marshal.Copy(data, 0, memoryBuffer.dataPointer, data.Length);
            return memoryBuffer;
        }

        private IntPtr dataPointer;
        private int capacity;
        private int size;
    }
}
