/*
 * Supplies one pipeline state for drawing a cube-mapped object. It pairs an object-space
 * camera-transform vertex shader with a cube-texture pixel shader, both described by
 * ShaderDescriptor attributes. The caller also receives the vertex shader's binding context, which
 * describes the input that its geometry must provide.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;
namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Default Shaders", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public sealed class CubemapShaders:IDisposable
    {

        private const string baseVS = "/fx/base/VS/";
        private const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(basePS + "/TextureCube.fx", "PS",ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps_cubeMap;

        [ShaderDescriptor(baseVS + "/TransformCamera_Position.fx", "VS_Object", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext transformPosition_cubeMap_object_VS;

        

        public void Dispose()
        {
            Utilities.SafeDispose(ref ps_cubeMap);
            Utilities.SafeDispose(ref transformPosition_cubeMap_object_VS);
        }

        //these shaders are interoperable with each order, thus, sharing there GeometryBindingContext is fine
        public PipelineState GetCubeMapObjectSpace(out GeometryBindingContext bindingContext)
        {
            // The out value is taken from the vertex shader, because the input signature belongs
            // to the vertex stage and not to the pixel shader.
            bindingContext = transformPosition_cubeMap_object_VS.BindingContext;
            return PipelineState.VSPS(transformPosition_cubeMap_object_VS.VertexShader, ps_cubeMap);
        }
    }
}
