/*
 * Holds the one pixel shader from RgbToFlippedBGR.fx and pairs it with the vertex shader of a
 * FullScreenTriangleShaders collection that the constructor borrows from the device factory.
 * GetPipelineState_RGB combines the position/UV vertex shader with ps_rgb. Dispose returns the
 * borrowed collection and disposes ps_rgb.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Graphics.Direct3D11.Compositing;
    [ShaderCollection("bgr and flipy y", SchaderCollectionStorage.PreferIsolated)]
    [ComVisible(false)]
    public sealed class BgrConverterShaders : IDisposable
    {
        const String baseEffectPath = "/fx/converters/";

        Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;

        /// <summary>
        /// This class does not assign ps_rgb; the attribute names the effect file, entry point PS
        /// and pixel stage for it.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/RgbToFlippedBGR.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_rgb;

        public PipelineState GetPipelineState_RGB()
        {
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_rgb);
        }

        public BgrConverterShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            triShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// The borrowed triangle shaders go back through the factory's Release, while ps_rgb, which
        /// belongs to this class, is disposed through SafeDispose.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref ps_rgb);
        }
    }
}
