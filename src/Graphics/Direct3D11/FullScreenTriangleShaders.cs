/*
 * Holds three vertex shaders from the same FullScreenTriangle.fx source that differ only in entry
 * point, and exposes each through a read-only property. Other collections, such as BlitShaders and
 * the debug views, obtain this collection from the device's factory and pair its position-plus-UV
 * variant with their own pixel shaders. Dispose disposes all three shaders.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Vertex Shaders for rendering a fullscreen triangle.
    /// </summary>
    [ShaderCollection("Default Shaders", SchaderCollectionStorage.Default)]
    [ComVisible(false)]
    public sealed class FullScreenTriangleShaders:IDisposable
    {

        private const string baseVS = "/fx/base/VS/";


        [ShaderDescriptor( baseVS + "/FullScreenTriangle.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle_Position_VS;

        [ShaderDescriptor( baseVS + "/FullScreenTriangle.fx", "VS_Position_UV", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle_PositionUV_VS;

        [ShaderDescriptor( baseVS + "/FullScreenTriangle.fx", "VS_Position_UV_Transform", ShaderByteCodeType.VertexShader)]
        VertexShaderResource fullScreenTriangle_PositionUV_Transform_VS;

        /// <summary>
        /// These are plain VertexShaderResource values with no binding context, unlike the
        /// transform shaders in the other collections, so callers get only the shader itself.
        /// </summary>
        public VertexShaderResource VS_FullScreenTriangle_Position { get { return fullScreenTriangle_Position_VS; } }
        public VertexShaderResource VS_FullScreenTriangle_Position_UV { get { return fullScreenTriangle_PositionUV_VS; } }
        public VertexShaderResource VS_FullScreenTriangle_Position_TransformUV { get { return fullScreenTriangle_PositionUV_Transform_VS; } }

        public void Dispose()
        {
            Utilities.SafeDispose(ref fullScreenTriangle_Position_VS);
            Utilities.SafeDispose(ref fullScreenTriangle_PositionUV_VS);
            Utilities.SafeDispose(ref fullScreenTriangle_PositionUV_Transform_VS);
        }
    }
}
