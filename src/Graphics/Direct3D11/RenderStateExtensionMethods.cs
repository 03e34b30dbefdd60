/*
 * Derives a changed RenderState from an existing one. Each method clones the input and replaces
 * one state object, plus its parameter in the overloads, so shared instances such as a preset
 * default are never modified.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class RenderStateExtensionMethods
    {
        public static RenderState WithRasterizer(this RenderState renderState, RasterizerState rasterizerState)
        {
            var ret = renderState.Clone();
            ret.Rasterizer = rasterizerState;
            return ret;
        }

        public static RenderState WithDepthStencil(this RenderState renderState, DepthStencilState depthStencilState)
        {
            var ret = renderState.Clone();
            ret.DepthStencil = depthStencilState;
            return ret;
        }
        /// <summary>
        /// Also sets the stencil reference; the overload above keeps the reference from the source.
        /// </summary>
        public static RenderState WithDepthStencil(this RenderState renderState, DepthStencilState depthStencilState, int depthStencilReference)
        {
            var ret = renderState.Clone();
            ret.DepthStencil = depthStencilState;
            ret.DepthStencilReference = depthStencilReference;
            return ret;
        }

        public static RenderState WithBlend(this RenderState renderState, BlendState blendState)
        {
            var ret = renderState.Clone();
            ret.Blend = blendState;
            return ret;
        }
        /// <summary>
        /// Also replaces the blend factor; the sample mask is always taken from the source.
        /// </summary>
        public static RenderState WithBlend(this RenderState renderState, BlendState blendState, Color4 blendFactor)
        {
            var ret = renderState.Clone();
            ret.Blend = blendState;
            ret.BlendFactor = blendFactor;
            return ret;
        }
    }
}
