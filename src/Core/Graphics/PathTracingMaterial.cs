/*
 * Surface description for path tracing, holding a material kind (diffuse, metallic or dielectric),
 * emissive and base colors, roughness and a reflection factor.
 */
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics
{
    public enum PathTracerMaterialKind
    {
        Diffuse, Metallic, Dielectric
    }

    public struct PathTracingMaterial
    {
        public PathTracerMaterialKind Kind;
        public Vector3 EmissiveColor;
        public Vector3 Color;
        public float roughness;
        public float reflectionFactor;
    }
}
