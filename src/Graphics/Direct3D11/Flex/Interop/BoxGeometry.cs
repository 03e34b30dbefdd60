/*
 * Sequential-layout box shape given by its half extents along each axis.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BoxGeometry
    {
        public Vector3 halfExtents;
    }
}
