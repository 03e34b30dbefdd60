/*
 * Sequential-layout capsule given by a radius followed by a half height.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CapsuleGeometry
    {
        public float radius;
        public float halfHeight;
    }
}
