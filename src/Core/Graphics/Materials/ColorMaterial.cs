using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Graphics.Materials
{
    /// <summary>
    /// Sequential layout keeps field order; each float after a Vector3 fills out the 16-byte block
    /// used in shader constant buffers. Reordering fields moves data in the shader.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct ColorMaterial
    {
        /// <summary>
        /// The emissive color
        /// </summary>
        public Vector3 emissive;

        /// <summary>
        /// Fills out the 16-byte block after the emissive color.
        /// </summary>
        public float emissivePadding;

        /// <summary>
        /// The diffuse color
        /// </summary>
        public Vector3 diffuseColor;

        /// <summary>
        /// The roughness. Defines the spread of the specular highlights.
        /// </summary>
        public float roughness;

        /// <summary>
        /// The specular color. Multiplies the specular highlights.
        /// </summary>
        public Vector3 specularColor;

        /// <summary>
        /// Scales reflections; no range is enforced here.
        /// </summary>
        public float reflectionIntensity;

        public float ambientIntensity;

        public float aoFactor;
    }
}
