/*
 * Creates eight rasterizer states on a device in the constructor, stores them in slots matching
 * the integer values of RasterizerStatePreset, and returns them through GetState; Dispose releases
 * all of them. The states come from one description edited step by step, so every setting changed
 * earlier carries into each later state.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class RasterizerStates : IDisposable
    {
        /// <summary>
        /// Eight slots, indexed by the preset's integer value, so preset values must line up with
        /// slots 0 to 7 as filled below.
        /// </summary>
        RasterizerState[] defaultStates;

        public RasterizerStates(Device device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            defaultStates = new RasterizerState[8];

            RasterizerStateDescription desc = new RasterizerStateDescription()
            {
                  CullMode = CullMode.Back,
                  DepthBias = 0,
                  DepthBiasClamp = 0.0f,
                  FillMode = FillMode.Solid,
                  IsAntialiasedLineEnabled = false,
                  IsDepthClipEnabled = true,
                  IsFrontCounterClockwise = false,
                  IsMultisampleEnabled = false,
                  IsScissorEnabled = false,
                  SlopeScaledDepthBias = 0.0f
            };


            defaultStates[0] = new RasterizerState(device, desc); // BackCull
            desc.CullMode = CullMode.Front;
            defaultStates[1] = new RasterizerState(device, desc); // FrontCull
            // From here on CullMode stays None, and after the next step depth clipping stays off,
            // for every remaining state, slots 3 to 5 included.
            desc.CullMode = CullMode.None;
            defaultStates[2] = new RasterizerState(device, desc); // None
            desc.IsDepthClipEnabled = false;
            defaultStates[7] = new RasterizerState(device, desc); // NoClip
            desc.IsScissorEnabled = true;
            defaultStates[6] = new RasterizerState(device, desc); // CropScreen
            desc.IsScissorEnabled = false;
            desc.FillMode = FillMode.Wireframe;
            // Slot 3 uses wireframe fill, no culling and no depth clip, with scissor off again.
            defaultStates[3] = new RasterizerState(device, desc);
            desc.FillMode = FillMode.Solid;
            desc.IsAntialiasedLineEnabled = true;
            // Slot 4 keeps solid fill with antialiased lines; slot 5 turns those off and enables
            // multisampling; both still have culling off and depth clipping disabled.
            defaultStates[4] = new RasterizerState(device, desc);
            desc.IsAntialiasedLineEnabled = false;
            desc.IsMultisampleEnabled = true;
            defaultStates[5] = new RasterizerState(device, desc);
        }

        public RasterizerState GetState(SeldaVik.Core.Graphics.RasterizerStatePreset preset)
        {
            return defaultStates[(int)preset];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
