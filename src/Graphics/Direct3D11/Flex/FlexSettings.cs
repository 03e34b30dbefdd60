/*
 * Joins the five Flex settings groups into one struct. Each group is itself a struct, so all five
 * are stored inline in this value.
 */
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    [Metadata("flt.library.graphics.direct3d11.flex.flexsettings", "GlobalSettings", "Flex", SubCategory = "", Author = "daldetro", Help = "")]
    [Join]
    public struct FlexSettings
    {
        public SimulationSettings Simulation;
        public FluidSimulationSettings Fluid;
        public FluidRenderSettings FluidRender;
        public DiffuseSimulationSettings Diffuse;
        public ClothSimulationSettings Cloth;
    }
}
