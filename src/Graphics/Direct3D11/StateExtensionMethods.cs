/*
 * Helpers that copy one setting into a Direct3D 11 sampler or blend description and return the
 * changed description, so presets can be built by chaining reassignments.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class StateExtensionMethods
    {
        /// <summary>
        /// The description arrives by value, so callers must keep the return value, as in desc =
        /// desc.ApplyUniformAddressMode(mode).
        /// </summary>
        public static SamplerStateDescription ApplyUniformAddressMode(this SamplerStateDescription description, TextureAddressMode mode)
        {
            description.AddressU = mode;
            description.AddressV = mode;
            description.AddressW = mode;
            return description;
        }

        public static SamplerStateDescription ApplyBorderColor(this SamplerStateDescription description, SharpDX.Color4 borderColor)
        {
            description.BorderColor = borderColor;
            return description;
        }

        /// <summary>
        /// Copies the same render-target blend settings into every element of RenderTarget; ref
        /// only avoids copying the argument on the call.
        /// </summary>
        public static BlendStateDescription ApplyToAllTargets(this BlendStateDescription description, ref RenderTargetBlendDescription targetDesc)
        {
            for (int i = 0; i < description.RenderTarget.Length; i++)
                description.RenderTarget[i] = targetDesc;
            return description;
        }

        public static BlendStateDescription1 ApplyToAllTargets1(this BlendStateDescription1 description, ref RenderTargetBlendDescription1 targetDesc)
        {
            for (int i = 0; i < description.RenderTarget.Length; i++)
                description.RenderTarget[i] = targetDesc;
            return description;
        }
    }
}
