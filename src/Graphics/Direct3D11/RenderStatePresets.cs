/*
 * Creates and owns the state collections for one Direct3D 11.1 device: logical blend, blend,
 * rasterizer, sampler and depth-stencil presets. It also builds a combined set from three of them
 * and a default RenderState drawn from those same collections. Callers reach each one through
 * read-only properties and release them with Dispose.
 */
using System;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class RenderStatePresets : IDisposable
    {
        BlendStates blendStates;
        RasterizerStates rasterizerStates;
        DepthStencilStates depthStencilStates;
        SamplerStates samplerStates;
        CombinedRenderStates combinedStates;
        LogicalBlendStates logicalStates;

        /// <summary>
        /// References states owned by the collections, so it stays usable only until Dispose.
        /// </summary>
        RenderState defaultState;

        public RenderState Default { get { return defaultState; } }
        public BlendStates Blend { get { return blendStates; } }
        public RasterizerStates Rasterizer { get { return rasterizerStates; } }
        public DepthStencilStates DepthStencil { get { return depthStencilStates; } }
        public SamplerStates Sampler { get { return samplerStates; } }
        public CombinedRenderStates Combined { get { return combinedStates; } }
        public LogicalBlendStates LogicalStates { get { return logicalStates; } }

        public RenderStatePresets(SharpDX.Direct3D11.Device1 device)
        {
            // LogicalBlendStates needs the Device1 itself; the other collections receive the same
            // object as a plain Device.
            logicalStates = new LogicalBlendStates(device);
            blendStates = new BlendStates(device);
            rasterizerStates = new RasterizerStates(device);
            samplerStates = new SamplerStates(device);
            depthStencilStates = new DepthStencilStates(device);
            // Must run after the three collections it takes are built.
            combinedStates = new CombinedRenderStates(blendStates, rasterizerStates, depthStencilStates);
            defaultState = RenderState.Default(blendStates, rasterizerStates, depthStencilStates);
        }

        public void Dispose()
        {
            if (blendStates != null)
            {
                Utilities.SafeDispose(ref logicalStates);
                Utilities.SafeDispose(ref blendStates);
                Utilities.SafeDispose(ref rasterizerStates);
                Utilities.SafeDispose(ref samplerStates);
                Utilities.SafeDispose(ref depthStencilStates);
            }
        }
    }
}
