/*
 * Holds a mutable set of output-merger and rasterizer settings that can be captured from a device
 * context, built from preset collections, copied, and bound back with Apply. The usual flow is
 * Default or CurrentlyBound for a starting point, the With extensions to derive variants, and
 * Apply before drawing.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class RenderState
    {
        public RasterizerState Rasterizer;
        public DepthStencilState DepthStencil;
        public BlendState Blend;
        public Color4 BlendFactor;
        public int DepthStencilReference;
        public int BlendSampleMask;

        /// <summary>
        /// The three state-object fields start null here; Default fills them from the preset
        /// collections.
        /// </summary>
        public RenderState()
        {
            BlendFactor = new Color4(0, 0, 0, 0);
            DepthStencilReference = 0;
            BlendSampleMask = Int32.MaxValue;
        }

        /// <summary>
        /// Reads each value from the context's current bindings, so the result can be applied later
        /// to restore what was bound at this moment.
        /// </summary>
        public static RenderState CurrentlyBound(DeviceContext deviceContext)
        {
            var ret = new RenderState();
            ret.Blend = deviceContext.OutputMerger.BlendState;
            ret.BlendFactor = deviceContext.OutputMerger.BlendFactor;
            ret.BlendSampleMask = deviceContext.OutputMerger.BlendSampleMask;
            ret.DepthStencil = deviceContext.OutputMerger.DepthStencilState;
            ret.DepthStencilReference = deviceContext.OutputMerger.DepthStencilReference;
            ret.Rasterizer = deviceContext.Rasterizer.State;
            return ret;
        }

        public static RenderState Default(BlendStates blendStates, RasterizerStates rasterizerStates, DepthStencilStates depthStencilStates)
        {
            var ret = new RenderState();
            ret.Blend = blendStates.GetState(SeldaVik.Core.Graphics.BlendStatePreset.NoBlending);
            ret.DepthStencil = depthStencilStates.GetState(SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadWrite);
            ret.Rasterizer = rasterizerStates.GetState(SeldaVik.Core.Graphics.RasterizerStatePreset.BackCull);
            return ret;
        }

        /// <summary>
        /// Shallow copy: the state objects are shared, not duplicated, so disposing one affects
        /// both copies.
        /// </summary>
        public RenderState Clone()
        {
            var ret = new RenderState();
            ret.Blend = Blend;
            ret.DepthStencil = DepthStencil;
            ret.Rasterizer = Rasterizer;
            ret.DepthStencilReference = DepthStencilReference;
            ret.BlendSampleMask = BlendSampleMask;
            ret.BlendFactor = BlendFactor;
            return ret;
        }

        public void Apply(DeviceContext deviceContext)
        {
            // The depth-stencil reference and the blend factor and sample mask only reach the
            // device together with their state objects, through these two calls.
            deviceContext.Rasterizer.State = Rasterizer;
            deviceContext.OutputMerger.SetDepthStencilState(DepthStencil, DepthStencilReference);
            deviceContext.OutputMerger.SetBlendState(Blend, BlendFactor, BlendSampleMask);
        }
    }
}
