/*
 * Builds Direct3D 11 pipeline states that draw a texture over the screen. Every method pairs the
 * full-screen-triangle vertex shader with one pixel shader, chosen either by the caller or by the
 * texture format. The vertex shader comes from a FullScreenTriangleShaders collection that the
 * constructor obtains from the device's factory and Dispose gives back, so the returned pipeline
 * states rely on that collection still being held. None of the pixel shader fields is assigned in
 * this class; each is described by its ShaderDescriptor attribute, which names a source file, an
 * entry point and a stage.
 */
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Basic Shader Loading.
    /// Allow create headless device in order to use shaders without ressource allocation
    /// </summary>
    [ShaderCollection("Blit Shaders", SchaderCollectionStorage.Default)]
    [ComVisible(false)]
    public sealed class BlitShaders : IDisposable
    {
        private const string baseVS = "/fx/base/VS/";
        private const string baseGS = "/fx/base/GS/";
        private const string basePS = "/fx/base/PS/";

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders fullScreenTriangleShaders;

        /// <summary>
        /// Holds one pixel shader per ColorChannel value, built with the CHANNEL macro.
        /// GetFullScreenTriangleTextureChannel indexes the array by the enum's integer value, so
        /// array position must follow the enum.
        /// </summary>
        [ShaderDescriptor(basePS + "/TexturedPS_Channel.fx", "PS", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("CHANNEL", typeof(ColorChannel))]
        PixelShaderResource[] ps_textured_channel;

        [ShaderDescriptor(basePS + "/Textured.fx", "PS_Constant_Multiply", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_textured_constant_multiply;

        [ShaderDescriptor(basePS + "/Textured.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_textured;


        public BlitShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            fullScreenTriangleShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }
        public PipelineState GetFullScreenTriangleTextureChannel(ColorChannel channel)
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, ps_textured_channel[(int)channel]);
        }
        public PipelineState Blit_Color_Multiply()
        {
            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, ps_textured_constant_multiply);
        }
        public PipelineState GetDisplayPipeline(Format format, bool allowMultiplyConstant)
        {
            switch (format)
            {

                // The listed one-channel formats always go through the red-channel shader, and
                // allowMultiplyConstant is ignored for them. For example, R16_Float gives
                // ps_textured_channel[(int)ColorChannel.Red]. Every other format falls through to
                // the choice below.
                case Format.R8_UNorm:
                case Format.R8_SNorm:
                case Format.R16_UNorm:
                case Format.R16_SNorm:
                case Format.R16_Float:
                case Format.R32_Float:
                    return GetFullScreenTriangleTextureChannel(ColorChannel.Red);
            };
            if (allowMultiplyConstant)
                return Blit_Color_Multiply();
            else
                return BlitTexture();
        }

        public PipelineState BlitTexture()
        {


            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV,ps_textured);
        }

        public PipelineState BlitTextureCustom(PixelShaderResource pixelShader)
        {


            return PipelineState.VSPS(fullScreenTriangleShaders.VS_FullScreenTriangle_Position_UV, pixelShader );
        }

        /// <summary>
        /// Only the view's format picks the shader, and a null view throws before any lookup is
        /// made.
        /// </summary>
        public PipelineState GetDisplayPipeline(Texture2dReadView readView, bool enableConstantMultiply)
        {
            if (readView == null)
                throw new ArgumentNullException(nameof(readView));

            return GetDisplayPipeline(readView.Format, enableConstantMultiply);
        }

        public void Dispose()
        {
            // The shared vertex-shader collection is handed back to the factory rather than
            // disposed here, because it came from the factory.
            graphicsDevice.ShaderCollectionFactory.Release(fullScreenTriangleShaders);

            Utilities.SafeDisposeAll(ps_textured_channel);
            Utilities.SafeDispose(ref ps_textured_constant_multiply);
            Utilities.SafeDispose(ref ps_textured);
        }
    }
}
