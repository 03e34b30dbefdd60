/*
 * Sequential-layout distance field reference: a scale vector followed by the field id.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SdfGeometry
    {
        public Vector3 scale;
        public DistanceFieldId id;
    }
}
