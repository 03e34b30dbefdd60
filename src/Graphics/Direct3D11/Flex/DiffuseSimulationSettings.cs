/*
 * Holds five diffuse particle values that FlexParams also carries under the same names and types,
 * including diffuseBallistic as an int.
 */
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    [Metadata("flt.library.graphics.direct3d11.flex.diffusesettings", "DiffuseSettings", "Flex", SubCategory = "", Author = "daldetro", Help = "")]
    [Join]
    public struct DiffuseSimulationSettings
    {
        public float diffuseThreshold;
        public float diffuseBuoyancy;
        public float diffuseDrag;
        public int diffuseBallistic;
        public float diffuseLifetime;
    }
}
