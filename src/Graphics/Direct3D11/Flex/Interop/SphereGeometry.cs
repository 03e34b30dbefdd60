/*
 * Sequential-layout sphere shape given by a single radius.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SphereGeometry
    {
        public float radius;
    }
}
