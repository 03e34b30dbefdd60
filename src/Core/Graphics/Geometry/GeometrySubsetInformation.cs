/*
 * Locates one subset inside shared vertex and index buffers by start offsets and element counts.
 */
namespace SeldaVik.Core.Graphics.Geometry
{
    public struct GeometrySubsetInformation
    {
        public int VertexCount;
        public int StartVertexLocation;
        public int IndexCount;
        public int StartIndexLocation;
    }
}
