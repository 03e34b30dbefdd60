/*
 * Two debug-view collections each return pipeline states that draw a full-screen triangle through
 * one debug pixel shader. ShadersDebugViews covers the distance-field, volume-slice and stencil
 * views, and ShadersDebugViews1d covers the 1D texture gradient and plot views. Both follow the
 * same lifecycle. The constructor obtains a FullScreenTriangleShaders collection from the device's
 * factory and caches its position-plus-UV vertex shader. Every getter pairs that cached shader
 * with one of the class's own pixel shaders. Dispose disposes the pixel shaders and then releases
 * the borrowed collection back to the factory.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Debug views", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public sealed class ShadersDebugViews:IDisposable
    {
        const string basePath = "/fx/debugviews/";

        /// <summary>
        /// Kept so that Dispose can reach the same factory that supplied triShaders.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Borrowed from triShaders and carrying no ShaderDescriptor, so Dispose leaves this shader
        /// to the collection it came from.
        /// </summary>
        VertexShaderResource fulltri;

        [ShaderDescriptor(  basePath + "/DistanceFieldView.fx", "PS_2D", ShaderByteCodeType.PixelShader)]
        PixelShaderResource viewSdf2d;

        [ShaderDescriptor(  basePath + "/DistanceFieldView.fx", "PS_3D", ShaderByteCodeType.PixelShader)]
        PixelShaderResource viewSdf3d;

        [ShaderDescriptor( basePath + "/VolumeSliceView.fx", "PS_3D", ShaderByteCodeType.PixelShader)]
        PixelShaderResource viewVolumeSlice3d;

        [ShaderDescriptor(  basePath + "/StencilView.fx", "PS_Equal", ShaderByteCodeType.PixelShader)]
        PixelShaderResource stencil_equal;

        [ShaderDescriptor(  basePath + "/StencilView.fx", "PS_HasFlag", ShaderByteCodeType.PixelShader)]
        PixelShaderResource stencil_hasflag;

        public ShadersDebugViews(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
            this.fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
        }

        /// <summary>
        /// Each getter builds its PipelineState from the same cached vertex shader, so every view
        /// here shares one vertex stage and differs only in the pixel stage.
        /// </summary>
        public PipelineState GetSdf2dView()
        {
            return PipelineState.VSPS(fulltri,viewSdf2d);
        }

        public PipelineState GetSdf3dView()
        {
            return PipelineState.VSPS(fulltri, viewSdf3d);
        }

        public PipelineState GeVolumeSliceView()
        {
            return PipelineState.VSPS(fulltri, viewVolumeSlice3d);
        }

        public PipelineState GetStencilEqual()
        {
            return PipelineState.VSPS(fulltri, stencil_equal);
        }

        public PipelineState GetStencilHasFlag()
        {
            return PipelineState.VSPS(fulltri, stencil_hasflag);
        }


        public void Dispose()
        {
            Utilities.SafeDispose(ref viewSdf2d);
            Utilities.SafeDispose(ref viewSdf3d);
            Utilities.SafeDispose(ref viewVolumeSlice3d);
            Utilities.SafeDispose(ref stencil_equal);
            Utilities.SafeDispose(ref stencil_hasflag);
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        }
    }

    [ShaderCollection("Debug views 1d", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public sealed class ShadersDebugViews1d : IDisposable
    {
        const string basePath = "/fx/debugviews/";

        /// <summary>
        /// Follows the same pattern as ShadersDebugViews: the device is kept for releasing
        /// triShaders in Dispose, and fulltri is borrowed from triShaders rather than described by
        /// an attribute.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        private FullScreenTriangleShaders triShaders;

        VertexShaderResource fulltri;

        [ShaderDescriptor(basePath + "/Texture1dGradientView.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource gradient1d;

        /// <summary>
        /// The PS_Red entry point of the gradient file backs GradientSingleChannel, while the PS
        /// entry point backs GradientMultiChannel.
        /// </summary>
        [ShaderDescriptor(basePath + "/Texture1dGradientView.fx", "PS_Red", ShaderByteCodeType.PixelShader)]
        PixelShaderResource gradient1dGray;

        [ShaderDescriptor(basePath + "/Texture1dPlotView.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource plot1d;

        [ShaderDescriptor(basePath + "/Texture1dPlotView.fx", "PS_Array", ShaderByteCodeType.PixelShader)]
        PixelShaderResource plot1dArray;


        public ShadersDebugViews1d(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>(SchaderCollectionStorage.Default);
            this.fulltri = triShaders.VS_FullScreenTriangle_Position_UV;
        }

        public PipelineState GradientMultiChannel()
        {
            return PipelineState.VSPS(fulltri, gradient1d);
        }
        public PipelineState GradientSingleChannel()
        {
            return PipelineState.VSPS(fulltri, gradient1dGray);
        }
        public PipelineState Plot()
        {
            return PipelineState.VSPS(fulltri, plot1d);
        }
        public PipelineState PlotArray()
        {
            return PipelineState.VSPS(fulltri, plot1dArray);
        }


        public void Dispose()
        {
            Utilities.SafeDispose(ref gradient1d);
            Utilities.SafeDispose(ref gradient1dGray);
            Utilities.SafeDispose(ref plot1d);
            Utilities.SafeDispose(ref plot1dArray);
            // As in ShadersDebugViews, the collection goes back to the factory instead of being
            // disposed here, because this class obtained it from the factory.
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        }
    }
}
