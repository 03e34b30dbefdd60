/*
 * Sizes a GPU geometry by its maximum vertex and index counts and switches optional vertex data on
 * or off. In a default value, every switch is false and every count is zero.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public struct GpuGeometryDescription
    {
        public int MaxVertexCount;
        public int MaxIndexCount;

        public bool EnableColor;

        public bool EnableTexCoord;

        public bool EnableObjectId;

        public bool EnableTangentFrame;

        // By default these ones are 0
        public int VertexWeightChannelCount;
        public int FaceWeightChannelCount;
    }
}
