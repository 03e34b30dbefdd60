/*
 * P/Invoke bindings into the native library named by DLLPATH, which is resolved on the first call.
 * They compute tangent frames and vertex normals, take raw IntPtr buffers plus counts, and hand
 * the native int result back unchanged.
 */
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11 {
    using System;
    using System.Resources;

    using DX = SharpDX;
    using Direct3D = SharpDX.Direct3D;
    using Direct3D11 = SharpDX.Direct3D11;
    using System.Runtime.InteropServices;
    using System.Security;
    using SharpDX;
    using SharpDX.Direct3D11;

    [ComVisible( false )]
    public static class MeshProcUtils {
        [Flags]
        public enum NormalsFlags {
            /// <summary>
            /// Angle is 0, so it is what remains when no other bit is set, and HasFlag(Angle) is
            /// true for every value. For example, Area | ClockWise gives 5.
            /// </summary>
            Angle = 0x0,

            Area = 0x1,

            NoWeight = 0x2,

            ClockWise = 0x4
        };

        private const string DLLPATH = "DirectXMeshLib_x64";

        [DllImport( DLLPATH )]
        public static unsafe extern int ComputeTangentFrame( IntPtr indices, int nFaces, IntPtr positions, IntPtr normals, IntPtr texcoords, int nVerts, IntPtr tangents, IntPtr bitangents );

        [DllImport( DLLPATH )]
        public static unsafe extern int ComputeNormals( IntPtr indices, int nFaces, IntPtr positions, int flags, IntPtr normals );
    }
}
