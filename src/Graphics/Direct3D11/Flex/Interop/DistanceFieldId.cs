/*
 * Wraps one unsigned id value in a sequential-layout struct.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DistanceFieldId
    {
        public uint Id;
    }
}
