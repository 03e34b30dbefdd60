/*
 * Per-material stencil-related options: glow pass mode, plus flags for shadow receiving, planar
 * reflection and unlit.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics
{
    public struct StencilMaterialOptions
    {
        public GlowPassMode GlowMode;
        public bool DisableShadowReceiver;
        public bool EnablePlanarReflection;
        public bool Unlit;
    }
}
