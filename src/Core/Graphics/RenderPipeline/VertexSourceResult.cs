/*
 * One bool per vertex input, mirroring the requirement fields, and filled as the out result of
 * IVertexSource.CheckPixelMaterialOptions.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public struct VertexSourceResult
    {
        public bool WorldPosition;
        public bool NormalVector;
        public bool TextureCoordinates;
        public bool TangentSpace;
        public bool VertexColor;
        public bool ObjectId;
        public bool MaterialId;
    }
}
