/*
 * Builds sixteen sampler states on a device at construction and returns them by preset value or by
 * a filter-plus-address pair. Slots 0 to 11 form three groups of four (linear, point and
 * anisotropic), each ordered wrap, clamp, mirror, border, which lets the second GetState add two
 * enum values to find a slot. Slots 12 to 15 are border-addressed extras with a white border,
 * including the two comparison samplers.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class SamplerStates : IDisposable
    {
        SamplerState[] defaultStates;

        /// <summary>
        /// defaultAnisotropyLevel goes into every description, though Direct3D uses it only with
        /// the anisotropic filter in slots 8 to 11.
        /// </summary>
        public SamplerStates(Device device, int defaultAnisotropyLevel = 4)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            defaultStates = new SamplerState[16];

            // One description is edited between creations, so each later state inherits every
            // field not changed since.
            var desc = new SamplerStateDescription()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap,
                AddressW = TextureAddressMode.Wrap,
                BorderColor = Color4.Black,
                ComparisonFunction = Comparison.Always,
                Filter = Filter.MinMagMipLinear,
                MaximumAnisotropy = defaultAnisotropyLevel,
                MaximumLod = Single.MaxValue,
                MinimumLod = Single.MinValue,
                MipLodBias = 0.0f
            };

            defaultStates[0] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Clamp);
            defaultStates[1] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Mirror);
            defaultStates[2] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Border);
            defaultStates[3] = new SamplerState(device, desc);
            // The filter changes here and the address mode is reset to Wrap next, so slot 4 starts
            // the point group.
            desc.Filter = Filter.MinMagMipPoint;
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Wrap);
            defaultStates[4] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Clamp);
            defaultStates[5] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Mirror);
            defaultStates[6] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Border);
            defaultStates[7] = new SamplerState(device, desc);

            desc.Filter = Filter.Anisotropic;
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Wrap);
            defaultStates[8] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Clamp);
            defaultStates[9] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Mirror);
            defaultStates[10] = new SamplerState(device, desc);
            desc = desc.ApplyUniformAddressMode(TextureAddressMode.Border);
            defaultStates[11] = new SamplerState(device, desc);

            // The address mode stays Border from slot 11 for all four remaining slots; only
            // filter, border colour and comparison change.
            desc.Filter = Filter.MinMagMipPoint;
            desc.BorderColor = Color4.White;
            defaultStates[12] = new SamplerState(device, desc);
            // Slots 13 and 14 compare with Less, using point and linear filtering respectively.
            desc.Filter = Filter.ComparisonMinMagMipPoint;
            desc.ComparisonFunction = Comparison.Less;
            defaultStates[13] = new SamplerState(device, desc);
            desc.Filter = Filter.ComparisonMinMagMipLinear;
            defaultStates[14] = new SamplerState(device, desc);
            // Slot 15 uses linear filtering, Border addressing and a white border.
            desc.Filter = Filter.MinMagMipLinear;
            desc.ComparisonFunction = Comparison.Less;
            defaultStates[15] = new SamplerState(device, desc);
        }

        public SamplerState GetState(SeldaVik.Core.Graphics.SamplerStatePreset preset)
        {
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// For example, Point (4) with Border (3) gives slot 7; with address values 0 to 3 the sum
        /// stays within slots 0 to 11.
        /// </summary>
        public SamplerState GetState(SeldaVik.Core.Graphics.SamplerFilterPreset filter, SeldaVik.Core.Graphics.SamplerClampPreset address)
        {
            // The filter values are already 0, 4 and 8, so Anisotropic (8) with Clamp (1) gives
            // slot 9.
            return defaultStates[(int)filter + (int)address];
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
