/*
 * Six boolean switches for optional particle data such as anisotropy, density and rigid bodies;
 * all are false in a default value.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public struct FlexEnvironmentD3DOptions
    {
        public bool enableTextureCoordinates;
        public bool enableTriangleIndices;
        public bool EnableAnisotropy;
        public bool EnableDensity;
        public bool EnableRigid;
        public bool EnableNeightbours;
    }
}
