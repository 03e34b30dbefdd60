/*
 * A 64-bit Offset and Length pair that locates one stored mesh.
 */
namespace SeldaVik.Core.Graphics.Geometry.Meshes
{
    public struct TriangleMeshAssetLocation
    {
        public long Offset;
        public long Length;
    }
}
