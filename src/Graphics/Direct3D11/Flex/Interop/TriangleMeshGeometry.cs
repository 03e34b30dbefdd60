/*
 * Sequential-layout triangle mesh reference: a scale vector followed by the mesh id.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TriangleMeshGeometry
    {
        public Vector3 scale;
        public TriangleMeshId id;
    }
}
