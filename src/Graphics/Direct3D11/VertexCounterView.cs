/*
 * Vertex count stored either as a value or as a location, alongside an IsInGpuBuffer flag and a
 * dispatch buffer, in explicit layout.
 */
using Direct3D = SharpDX.Direct3D;
using Direct3D11 = SharpDX.Direct3D11;
using System;
using System.Resources;
using System.Runtime.InteropServices;
using DX = SharpDX;

namespace SeldaVik.Graphics.Direct3D11 {
    using SeldaVik.Graphics.Direct3D11;

    [StructLayout( LayoutKind.Explicit )]
    public struct VertexCounterView {
        [FieldOffset( 0 )]
        public bool IsInGpuBuffer;

        /// <summary>
        /// VertexCount and VertexCountLocation both sit at offset 4, so they are one four-byte
        /// field under two names, and setting one overwrites the other.
        /// </summary>
        [FieldOffset( 4 )]
        public int VertexCount;

        [FieldOffset( 4 )]
        public int VertexCountLocation;

        [FieldOffset( 8 )]
        public SharpDX.Direct3D11.Buffer DispatchBuffer;
    }
}
