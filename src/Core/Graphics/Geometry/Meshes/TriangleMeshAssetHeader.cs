/*
 * Asset header holding a format Version, the number of meshes and an int for the mesh location
 * table.
 */
namespace SeldaVik.Core.Graphics.Geometry.Meshes
{
    public struct TriangleMeshAssetHeader
    {
        public int Version;
        public int MeshCount;
        public int MeshLocationTable;
    }
}
