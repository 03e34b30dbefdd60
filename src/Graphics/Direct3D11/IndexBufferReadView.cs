/*
 * Index buffer bundled with its raw shader view, an index count view, an index width flag and the
 * first-index offset.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct IndexBufferReadView {
        public SharpDX.Direct3D11.Buffer Buffer;
        public RawBufferReadView ShaderReadView;
        public IndexCounterView IndicesView;
        public bool LargeIndexFormat;
        public int FirstIndexLocation;
    }
}
