/*
 * Vertex buffer bundled with its raw shader view, a vertex count view, the per-vertex size and the
 * first-vertex offset.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct VertexBufferReadView {
        public SharpDX.Direct3D11.Buffer Buffer;
        public RawBufferReadView ShaderReadView;
        public VertexCounterView VertexCountView;
        public int VertexSize;
        public int FirstVertexLocation;
    }
}
