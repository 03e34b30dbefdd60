/*
 * Unbinds state from a Direct3D 11 device context: shaders on every pipeline stage, shader
 * resource views, compute unordered access views, and render targets with the depth stencil.
 * Unbinding passes arrays of null views that are allocated once and shared, so most calls allocate
 * nothing.
 */
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)]
	public static class DeviceContextExtensionMethods
    {
        /// <summary>
        /// Static arrays left at their default null entries; their lengths set how many slots each
        /// clear call covers, and assigning an entry would bind that view instead of clearing it.
        /// </summary>
        static readonly RenderTargetView[] nullTargetViews = new RenderTargetView[8];
        static readonly ShaderResourceView[] nullShaderViews = new ShaderResourceView[128];//this therefore supports up to feature level 11.0
        static readonly UnorderedAccessView[] nullUnorderedViews = new UnorderedAccessView[64];//64 max slots for unordered writes (with current hardware, in the vast majority of cases its actually 8)
        /// <summary>
        /// All-zero initial counters passed alongside the null unordered access views.
        /// </summary>
        static readonly int[] defaultInitialCounts = new int[64];

        public static void ClearPipelineShaders(this DeviceContext deviceContext)
        {
            deviceContext.VertexShader.Set(null);
            deviceContext.HullShader.Set(null);
            deviceContext.DomainShader.Set(null);
            deviceContext.GeometryShader.Set(null);
            deviceContext.PixelShader.Set(null);
        }

        /// <summary>
        /// The feature level selects a slot count, and that many null views are bound.
        /// </summary>
        public static void ClearComputeWriteViews(this DeviceContext deviceContext, Device device)
        {
            int count = 0;

            // Example: a Level_11_0 device gives count 8, so fresh eight-element view and counter
            // arrays are allocated for this call; only the default case reuses the shared
            // 64-element arrays.
            switch(device.FeatureLevel)
            {
                case SharpDX.Direct3D.FeatureLevel.Level_10_0:
                case SharpDX.Direct3D.FeatureLevel.Level_10_1:
                    count = 1;
                    break;

                case SharpDX.Direct3D.FeatureLevel.Level_11_0:
                    count = 8;
                    break;
                default:
                    count = 64;
                    break;
            }

            //set all the write views to null
            if (count > 0)
                deviceContext.ComputeShader.SetUnorderedAccessViews(0, count == 64 ? nullUnorderedViews : new UnorderedAccessView[count], count == 64 ? defaultInitialCounts : new int[count]);
        }

        public static void ClearComputeReadViews(this DeviceContext deviceContext)
        {
            deviceContext.ComputeShader.SetShaderResources(0, nullShaderViews);
        }

        public static void ClearPipelineReadViews(this DeviceContext deviceContext)
        {
            deviceContext.VertexShader.SetShaderResources(0, nullShaderViews);
            deviceContext.HullShader.SetShaderResources(0, nullShaderViews);
            deviceContext.DomainShader.SetShaderResources(0, nullShaderViews);
            deviceContext.GeometryShader.SetShaderResources(0, nullShaderViews);
            deviceContext.PixelShader.SetShaderResources(0, nullShaderViews);
        }

        public static void ClearRenderTargetsAndDepthStencil(this DeviceContext deviceContext)
        {
            // A null depth stencil view and eight null render targets unbind the whole output
            // merger in one call.
            deviceContext.OutputMerger.SetRenderTargets(null, nullTargetViews);
        }
    }
}
