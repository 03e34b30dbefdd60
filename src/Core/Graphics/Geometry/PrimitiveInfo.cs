using SharpDX;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// What a builder will produce for a descriptor: vertex and index counts and the bounds.
    /// </summary>
    public struct PrimitiveInfo
    {
        public readonly int VertexCount;
        public readonly int IndexCount;
        public readonly BoundingBox Bounds;

        public PrimitiveInfo(int vertexCount, int indexCount, BoundingBox bounds)
        {
            VertexCount = vertexCount;
            IndexCount = indexCount;
            Bounds = bounds;
        }
    }
}
