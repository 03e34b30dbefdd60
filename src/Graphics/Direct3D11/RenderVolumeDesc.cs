/*
 * Describes a pooled volume texture: Equals compares Size, Format and WriteMode, and the resource
 * pool reuses an entry only when all three match.
 */
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public struct RenderVolumeDesc : IEquatable<RenderVolumeDesc>
    {
        public Int3 Size;
        public Format Format;
        public VolumeWriteMode WriteMode;

        public bool Equals(RenderVolumeDesc other)
        {
            return this.Size == other.Size &&
                this.Format == other.Format && this.WriteMode == other.WriteMode;
        }
    }
}
