/*
 * Fluid parameters that match FlexParams fields of the same names. Only cohesion carries a Default
 * attribute, 0.5; the other six fields declare none.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    [Metadata("flt.library.graphics.direct3d11.flex.fluidsettings", "FluidSettings", "Flex", SubCategory = "", Author = "daldetro", Help = "")]
    [Join]
    public struct FluidSimulationSettings
    {
        [Default(0.5f)]
        public float cohesion;
        public float surfaceTension;
        public float viscosity;
        public float vorticityConfinement;
        public float solidPressure;
        public float freeSurfaceDrag;
        public float buoyancy;
    }
}
