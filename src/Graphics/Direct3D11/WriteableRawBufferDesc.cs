/*
 * Describes a pooled raw buffer; two descriptions match for reuse only when both Size and
 * ReadFlags are equal.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public struct WriteableRawBufferDesc : IEquatable<WriteableRawBufferDesc>
    {
        public int Size;
        public RawBufferReadFlags ReadFlags;

        public bool Equals(WriteableRawBufferDesc other)
        {
            return this.Size == other.Size && this.ReadFlags == other.ReadFlags;
        }
    }
}
