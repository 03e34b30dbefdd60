using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Pool key for structured buffers; total size is ElementCount times ElementSize, for example
    /// 1024 elements of 16 bytes give 16384 bytes.
    /// </summary>
    [ComVisible(false)]
    public struct WriteableStructuredBufferDesc : IEquatable<WriteableStructuredBufferDesc>
    {
        /// <summary>
        /// The amount of elements
        /// </summary>
        public int ElementCount;

        /// <summary>
        /// The size, in bytes, of each element
        /// </summary>
        public int ElementSize;

        /// <summary>
        /// Part of the key, so buffers that differ only in write view option are never shared.
        /// </summary>
        public StructuredBufferWriteViewOption WriteViewOption;

        public bool Equals(WriteableStructuredBufferDesc other)
        {
            return this.ElementCount == other.ElementCount && this.ElementSize == other.ElementSize && this.WriteViewOption == other.WriteViewOption;
        }
    }
}
