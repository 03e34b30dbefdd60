/*
 * Bit flags combined per material, marking pixel writes, no shading, glow-pass inclusion or
 * exclusion, complex pixels, no shadow receipt and planar reflection.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [Flags()]
    [ComVisible(false)] // not visible to COM components
    public enum StencilMaterialBits
    {
        None = 0,
        PixelWrite = 0x1,
        NoShading = 0x2,
        ForceToGlowPass = 0x4,
        IgnoreInGlowPass = 0x8,
        ComplexPixel = 0x10,
        DisableShadowReceive = 0x20,
        /// <summary>
        /// The highest flag is 0x40, so all seven flags fit together in one byte.
        /// </summary>
        AddPlanarReflection = 0x40
    }
}
