/*
 * Collects the bloom post-processing pixel shaders from Bloom.fx and turns each one into a
 * full-screen pipeline state. Every getter pairs the full-screen-triangle vertex shader with one
 * pixel shader field. The bright-pass variants, the two Gaussian blur directions, the tent down-
 * and upsample passes and the two composite passes each get their own getter, and the caller picks
 * which chain to run. The constructor gets the shared FullScreenTriangleShaders collection from
 * the device's factory. Dispose hands that collection back and disposes each pixel shader, so the
 * getters are only usable between construction and Dispose.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{

    [ComVisible(false), ShaderCollection("Post : Bloom", SchaderCollectionStorage.PreferShared)]
    public sealed class BloomShaders : IDisposable
    {
        const string baseEffectPath = "/fx/scene/postprocessing/";

        readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Source of the vertex shader that every getter in this class uses. It is taken from the
        /// factory in the constructor and given back through the factory's Release in Dispose, not
        /// disposed directly.
        /// </summary>
        FullScreenTriangleShaders triShaders;

        /// <summary>
        /// The class itself only reads and disposes the shader fields. Each attribute names
        /// Bloom.fx, the entry point and the shader stage for its field.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_brightPass;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_brightPass_stencil;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil_Over", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_brightPass_stencil_over;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil_Map", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_brightPass_map_stencil;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_BrightPass_Stencil_Map_Over", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_brightPass_map_stencil_over;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_GaussianBlur", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_gaussianx;

        /// <summary>
        /// Uses the same entry point as ps_gaussianx. The only difference is the BLUR_Y macro set
        /// to 1, so the BlurX and BlurY pipelines differ in this define alone.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_GaussianBlur", ShaderByteCodeType.PixelShader)]
        [ShaderMacro("BLUR_Y", "1")]
        PixelShaderResource ps_gaussiany;

        /// <summary>
        /// The tent downsample and upsample shaders, together with ps_tent_composite, make a
        /// separate chain from the Gaussian blur plus ps_composite path.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Tent_Downsample", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_tentdown;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Tent_Upsample", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_tentup;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Composite", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_composite;

        [ShaderDescriptor(baseEffectPath + "/Bloom.fx", "PS_Tent_Composite", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_tent_composite;

        /// <summary>
        /// Every getter pairs VS_FullScreenTriangle_Position_UV with one pixel shader. That read
        /// fails if triShaders was never set.
        /// </summary>
        public PipelineState GetPipelineState_BrightPass()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass);
        }

        public PipelineState GetPipelineState_BrightPass_Stencil()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_stencil);
        }

        public PipelineState GetPipelineState_BrightPass_Stencil_Over()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_stencil_over);
        }

        public PipelineState GetPipelineState_BrightPass_Map_Stencil()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_map_stencil);
        }

        public PipelineState GetPipelineState_BrightPass_Map_Stencil_Over()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_brightPass_map_stencil_over);
        }

        public PipelineState GetPipelineState_BlurX()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_gaussianx);
        }

        public PipelineState GetPipelineState_BlurY()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_gaussiany);
        }
        
        public PipelineState GetPipelineState_Composite()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_composite);
        }

        public PipelineState GetPipelineState_Tent_Down()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_tentdown);
        }

        public PipelineState GetPipelineState_Tent_Up()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_tentup);
        }

        public PipelineState GetPipelineState_Tent_Composite()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_tent_composite);
        }

        public BloomShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // Asks for Default storage for the triangle shaders. This class's own attribute asks
            // for PreferShared.
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            // Gives the triangle shader collection back to the factory that created it. The pixel
            // shaders below are owned here and disposed one by one.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDispose(ref ps_brightPass);
            Utilities.SafeDispose(ref ps_brightPass_stencil);
            Utilities.SafeDispose(ref ps_brightPass_stencil_over);
            Utilities.SafeDispose(ref ps_brightPass_map_stencil);
            Utilities.SafeDispose(ref ps_brightPass_map_stencil_over);
            Utilities.SafeDispose(ref ps_gaussianx);
            Utilities.SafeDispose(ref ps_gaussiany);
            Utilities.SafeDispose(ref ps_composite);
            Utilities.SafeDispose(ref ps_tentdown);
            Utilities.SafeDispose(ref ps_tentup);
            Utilities.SafeDispose(ref ps_tent_composite);
        }
    }
}
