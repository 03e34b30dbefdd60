/*
 * Collects the seven pixel shaders of the jump-flood effect file and pairs each with the
 * VS_FullScreenTriangle_Position vertex shader to make two-stage pipeline states. That vertex
 * shader belongs to a separate collection, which the constructor obtains from the device's
 * factory. Dispose frees the seven pixel shaders and then hands that collection back to the
 * factory.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection(name: "Distance field generator : GS")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class JumpFloodShaders : System.IDisposable
    {
        /// <summary>
        /// The device is kept so Dispose can return the vertex shader collection to the same
        /// factory that created it.
        /// </summary>
        readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// The factory owns this collection, so it has to be released through the factory and not
        /// disposed.
        /// </summary>
        FullScreenTriangleShaders fullScreenTriangleShaders;

        /// <summary>
        /// The pixel shader fields are filled through their descriptor attributes, because the
        /// constructor sets only the device and the vertex shader collection.
        /// </summary>
        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_Edge", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_edge;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_Init", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_init;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_Init_Invert", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_init_invert;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_JumpFlood", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_jumpflood;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_Get_Unsigned", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_get_unsigned;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_Get_Signed_TwoPass", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_get_signed_twopass;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/JumpFlood.fx", "PS_Get_Signed_Edge", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_get_signed_edge;

        public JumpFloodShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.fullScreenTriangleShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Each getter combines the shared vertex shader with one pixel shader when it is called,
        /// so it needs the collection to still be loaded and not yet disposed.
        /// </summary>
        public PipelineState GetPipelineState_Edge()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_edge);
        }

        public PipelineState GetPipelineState_Init()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_init);
        }

        public PipelineState GetPipelineState_Init_Invert()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_init_invert);
        }

        public PipelineState GetPipelineState_JumpFlood()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_jumpflood);
        }

        public PipelineState GetPipelineState_Get_Unsigned()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_get_unsigned);
        }

        public PipelineState GetPipelineState_Get_Signed_TwoPass()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_get_signed_twopass);
        }

        public PipelineState GetPipelineState_Get_Signed_Edge()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position, ps_get_signed_edge);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.ps_edge);
            Core.Utilities.SafeDispose(ref this.ps_init_invert);
            Core.Utilities.SafeDispose(ref this.ps_init);
            Core.Utilities.SafeDispose(ref this.ps_jumpflood);
            Core.Utilities.SafeDispose(ref this.ps_get_unsigned);
            Core.Utilities.SafeDispose(ref this.ps_get_signed_twopass);
            Core.Utilities.SafeDispose(ref this.ps_get_signed_edge);
            // The vertex shader collection is released last, through the factory, since this class
            // did not create it.
            this.graphicsDevice.ShaderCollectionFactory.Release(fullScreenTriangleShaders);
        }
    }
}
