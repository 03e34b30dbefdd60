/*
 * Describes what a pixel material needs: seven per-input requirement levels that match
 * VertexSourceOptions field for field, plus a shading model and flags for custom depth, clipping
 * and flat normals. IVertexSource.CheckPixelMaterialOptions takes it by ref and answers with a
 * VertexSourceResult holding one bool per input.
 */
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public struct PixelMaterialOptions
    {
        public FeatureRequirement WorldPosition;
        public FeatureRequirement NormalVector;
        public FeatureRequirement TextureCoordinates;
        public FeatureRequirement TangentSpace;
        public FeatureRequirement VertexColor;
        public FeatureRequirement ObjectId;
        public FeatureRequirement MaterialId;

        public bool WritesCustomDepth;
        public bool PerformsClipping;
        public ShadingModel ShadingModel;
        public bool FlatNormalsEnabled;
    }
}
