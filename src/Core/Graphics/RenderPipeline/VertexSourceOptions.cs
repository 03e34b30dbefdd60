/*
 * Seven per-input requirement levels for a vertex source, whose names and order match the first
 * seven fields of PixelMaterialOptions and the bools of VertexSourceResult.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public struct VertexSourceOptions
    {
        public FeatureRequirement WorldPosition;
        public FeatureRequirement NormalVector;
        public FeatureRequirement TextureCoordinates;
        public FeatureRequirement TangentSpace;
        public FeatureRequirement VertexColor;
        public FeatureRequirement ObjectId;
        public FeatureRequirement MaterialId;
    }
}
