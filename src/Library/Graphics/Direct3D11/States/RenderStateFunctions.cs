/*
 * Node functions that assemble a combined render state by taking an incoming state, or the device
 * default when none is given, and replacing one part of it with a device preset. Calls chain so
 * that each call overrides only its own slot. Sampler functions return shared sampler presets
 * directly. RasterizerBias is the one function that creates device objects: it builds rasterizer
 * states with custom depth bias, keeps them in a dictionary that this instance owns, and disposes
 * them all in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.States
{
	[ComVisible(false)]
	[ServiceImporter]
	public class RenderStateFunctions : IDisposable
	{
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Keyed by preset, depth bias and slope bias. Each distinct key adds one entry, which
        /// lives until Dispose.
        /// </summary>
        private Dictionary<Tuple<RasterizerStatePreset, int, float>, RasterizerState> biasStates = new Dictionary<Tuple<RasterizerStatePreset, int, float>, RasterizerState>();

 

        public RenderStateFunctions(Direct3D11GraphicsDevice graphicsDevice)

        {

            if (graphicsDevice == null)

            {

                throw new ArgumentNullException("graphicsDevice");

            }

            this.graphicsDevice = graphicsDevice;

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.renderstate", "RenderState", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public RenderState RenderState(RenderStatePreset preset)

        {

            // Returns the device's combined preset as it is, with no clone, so it should be
            // treated as read-only.
            return this.graphicsDevice.RenderStates.Combined.GetState(preset);

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.rasterizer", "Rasterizer", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public RenderState Rasterizer(RenderState state, RasterizerStatePreset preset)

        {

            RenderState clone;

            // A null input falls back to a clone of the device default, so a chain can begin with
            // any of these functions.
            if (state == null)

            {

                clone = this.graphicsDevice.RenderStates.Default.Clone();

            }

            else

            {

                clone = state.Clone();

            }

            // Only the rasterizer slot changes, and blend and depth-stencil keep whatever the
            // input state carried.
            clone.Rasterizer = this.graphicsDevice.RenderStates.Rasterizer.GetState(preset);

            return clone;

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.blend", "Blend", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public RenderState Blend(RenderState state, BlendStatePreset preset)

        {

            RenderState clone;

            if (state == null)

            {

                clone = this.graphicsDevice.RenderStates.Default.Clone();

            }

            else

            {

                clone = state.Clone();

            }

            clone.Blend = this.graphicsDevice.RenderStates.Blend.GetState(preset);

            return clone;

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.logicalblend", "LogicalBlend", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public RenderState LogicalBlend(RenderState state, LogicOperation preset)

        {

            RenderState clone;

            if (state == null)

            {

                clone = this.graphicsDevice.RenderStates.Default.Clone();

            }

            else

            {

                clone = state.Clone();

            }

            // This writes the same Blend slot as Blend does, so whichever of the two runs last in
            // a chain wins.
            clone.Blend = this.graphicsDevice.RenderStates.LogicalStates.GetState(preset);

            return clone;

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.depthstencil", "DepthStencil", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public RenderState DepthStencil(RenderState state, DepthStencilStatePreset preset, int stencilReference)

        {

            RenderState clone;

            if (state == null)

            {

                clone = this.graphicsDevice.RenderStates.Default.Clone();

            }

            else

            {

                clone = state.Clone();

            }

            clone.DepthStencil = this.graphicsDevice.RenderStates.DepthStencil.GetState(preset);

            // The stencil reference goes with the state so that it is applied together with the
            // chosen depth-stencil preset.
            clone.DepthStencilReference = stencilReference;

            return clone;

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.sampler", "Sampler", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public SamplerState Sampler(SamplerStatePreset preset)

        {

            // Samplers stand alone, not inside a RenderState, and each call returns the device's
            // shared preset object.
            return this.graphicsDevice.RenderStates.Sampler.GetState(preset);

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.samplerfilteradress", "Sampler", "Direct3D11", SubCategory = "FilterAndAddress", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public SamplerState SamplerFilterAddress(SamplerFilterPreset filter, SamplerClampPreset address)

        {

            // Filter and address mode are chosen on their own, so the device can combine them, for
            // example linear filtering with clamping.
            return this.graphicsDevice.RenderStates.Sampler.GetState(filter, address);

        }

 

        [Metadata("flt.library.graphics.direct3d11.states.rasterizerbias", "RasterizerBias", "Direct3D11", Author = "jdoe", Help = "")]

        [Slicewise(false)]

        [Operator(false)]

        public RenderState RasterizerBias(RenderState state, RasterizerStatePreset preset, int depthBias = 1, float slopeScaleBias = 0f)

        {

            RenderState clone;

            if (state == null)

            {

                clone = this.graphicsDevice.RenderStates.Default.Clone();

            }

            else

            {

                clone = state.Clone();

            }

            // The preset is set first only so that its description can be read as a template for
            // the biased copy.
            clone.Rasterizer = this.graphicsDevice.RenderStates.Rasterizer.GetState(preset);

            // RasterizerStateDescription is a struct, so desc is a copy and editing it leaves the
            // preset untouched.
            RasterizerStateDescription desc = clone.Rasterizer.Description;

            desc.DepthBias = depthBias;

            // Float keys compare exactly: 0.5 and 0.5000001 each get their own state object.
            desc.SlopeScaledDepthBias = slopeScaleBias;

            // A device state object is created once per preset and bias pair and then reused.
            Tuple<RasterizerStatePreset, int, float> key = Tuple.Create(preset, depthBias, slopeScaleBias);

            RasterizerState biased;

            if (!this.biasStates.TryGetValue(key, out biased))

            {

                // Creating a new state needs the native device. The preset states are left alone,
                // and only states stored in the cache are freed in Dispose.
                Device view = (Device)this.graphicsDevice;

                biased = new RasterizerState(view, desc);

                this.biasStates[key] = biased;

            }

            clone.Rasterizer = biased;

            return clone;

        }

        public void Dispose()

        {

            // Only cached bias states are disposed here, because the preset states belong to the
            // device.
            foreach (RasterizerState biased in this.biasStates.Values)

                biased.Dispose();

            this.biasStates.Clear();

        }
	}
}
