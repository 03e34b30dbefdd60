/*
 * Describes a draw range as a start index and an index count, plus a primitive topology.
 */
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public struct GeometryDisplayDescription
    {
        public int StartIndex;
        public int IndexCount;
        public PrimitiveTopology topology;
    }
}
