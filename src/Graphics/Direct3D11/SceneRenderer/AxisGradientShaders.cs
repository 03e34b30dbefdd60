/*
 * Supplies pipelines that draw geometry with a color gradient along one axis. One vertex shader is
 * paired with one of three pixel shaders chosen by GetPipeline. BindingContext exposes the vertex
 * shader's input binding so callers can match their geometry to it.
 */
using System;
using SeldaVik.Core.Graphics;
 
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Contains shaders used to render axis gradients
    /// </summary>
    [ShaderCollection("Axis gradients", SchaderCollectionStorage.PreferShared)]
    public class AxisGradientShaders : IDisposable
    {
        /// <summary>
        /// Returns the associated binding context.
        /// </summary>
        public GeometryBindingContext BindingContext
        {
            // Taken from the shared vertex shader, so it holds for every pipeline GetPipeline
            // returns.
            get{ return this.vs.BindingContext; }
        }
 
        #region shaders
 
        /// <summary>
        /// Every pipeline uses this vertex shader; only the pixel stage changes with the axis.
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/SingleGeometryFetch.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        protected VertexShaderWithBindingContext vs;
 
        [ShaderDescriptor("/fx/scene/materials/AxisColorGradient.fx", "PS_X", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_x;
 
        [ShaderDescriptor("/fx/scene/materials/AxisColorGradient.fx", "PS_Y", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_y;
 
        [ShaderDescriptor("/fx/scene/materials/AxisColorGradient.fx", "PS_Z", ShaderByteCodeType.PixelShader)]
        protected PixelShaderResource ps_z;
 
        #endregion
 
        /// <summary>
        /// Returns a pipeline state for a particular axis
        /// </summary>
        /// <param name="axis">Axis to use</param>
        /// <returns>Pipeline</returns>
        public PipelineState GetPipeline(Core.Maths.Axis axis)
        {
            // Any axis value other than X or Y falls to the default branch, so Z and any other
            // value get the PS_Z pixel shader; for example Axis.Y yields VSPS(vs, ps_y).
            switch (axis)
            {
                case Core.Maths.Axis.X:
                    return PipelineState.VSPS(this.vs.VertexShader, this.ps_x);
                case Core.Maths.Axis.Y:
                    return PipelineState.VSPS(this.vs.VertexShader, this.ps_y);
                default:
                    return PipelineState.VSPS(this.vs.VertexShader, this.ps_z);
            }
        }
 
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_x);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_x);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_y);
            SeldaVik.Core.Utilities.SafeDispose(ref this.ps_z);
        }
    }
}
