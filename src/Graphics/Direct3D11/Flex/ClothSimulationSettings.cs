/*
 * Groups cloth drag, lift and a wind vector. FlexSettings embeds it, and FlexParams has fields of
 * the same names.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    [Metadata("flt.library.graphics.direct3d11.flex.clothsettings", "ClothSettings", "Flex", SubCategory = "", Author = "daldetro", Help = "")]
    [Join]
    public struct ClothSimulationSettings
    {
        public float Drag;
        public float Lift;
        public Vector3 Wind;
    }
}
