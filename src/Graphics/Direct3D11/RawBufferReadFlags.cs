/*
 * Ways a raw buffer can be read, as bits. None is 0, and VertexBuffer | ShaderView gives 5.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    [Flags]
    public enum RawBufferReadFlags {
        None = 0,
        VertexBuffer = 1,
        IndexBuffer = 2,
        ShaderView = 4,
        IndirectArgument = 8,
    }

}
