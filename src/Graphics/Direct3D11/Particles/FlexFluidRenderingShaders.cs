/*
 * Gathers the shaders used to draw a fluid as screen-space ellipsoids and then blur its depth, and
 * hands them out as ready-made pipeline states. The shader fields carry descriptors that name an
 * effect file and an entry point, and the two vertex shader fields differ only in the
 * POSITION_FLOAT4 macro. The full-screen triangle vertex shader is borrowed from the device's
 * shader collection factory at construction. Dispose gives that collection back to the factory and
 * disposes the fields this class holds.
 */
#region using directives

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using Utilities = SeldaVik.Core.Utilities;

#endregion using directives

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlexFluidRenderingShaders : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can reach the same factory that supplied fullTriShaders.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Comes from the device factory, not from this class, so Dispose releases it through the
        /// factory instead of disposing it.
        /// </summary>
        private FullScreenTriangleShaders fullTriShaders;

        #region Shaders

        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("POSITION_FLOAT4", "0")]
        VertexShaderResource vertexShader;

        /// <summary>
        /// Same entry point as vertexShader, built with POSITION_FLOAT4 set to 1 rather than 0;
        /// EllipsoidsPipelineState picks between the two.
        /// </summary>
        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderMacro("POSITION_FLOAT4", "1")]
        VertexShaderResource vertexShader_float4;

        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource geometryShader;

        [ShaderDescriptor("/fx/scene/misc/EllipsoidRenderer.fx", "PS", ShaderByteCodeType.PixelShader)] 
        PixelShaderResource pixelShader;
        

        [ShaderDescriptor("/fx/algorithms/fluids/DepthBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource depthBlurShader; 
        
        #endregion

        #region Constructor
        
        public FlexFluidRenderingShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // SchaderCollectionStorage.Default is passed as it stands and is the storage the
            // factory uses for this collection.
            fullTriShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref vertexShader);
            Utilities.SafeDispose(ref vertexShader_float4);
            Utilities.SafeDispose(ref geometryShader);
            Utilities.SafeDispose(ref pixelShader);
            Utilities.SafeDispose(ref depthBlurShader);
            
            // Runs after the owned shaders are disposed and gives the borrowed collection back to
            // the factory that created it.
            graphicsDevice.ShaderCollectionFactory.Release(fullTriShaders);
        }

        #endregion

        #region Pipeline
        /// <summary>
        /// The flag only picks the vertex shader variant (true uses the one built with
        /// POSITION_FLOAT4 = 1). The geometry and pixel shaders are the same in both cases.
        /// </summary>
        public PipelineState EllipsoidsPipelineState(bool float4)
        {
            return
                float4 ?
                PipelineState.VS_GS_PS(vertexShader_float4, geometryShader, pixelShader)
                : PipelineState.VS_GS_PS(vertexShader, geometryShader, pixelShader);
        }

        public PipelineState DepthBlurPipelineState()
        {
            // Pairs the shared full-screen triangle vertex shader, which outputs position and UV,
            // with the depth blur pixel shader for a full-screen pass.
            return PipelineState.VSPS(fullTriShaders.VS_FullScreenTriangle_Position_UV, depthBlurShader);
        }

        #endregion
    }
}
