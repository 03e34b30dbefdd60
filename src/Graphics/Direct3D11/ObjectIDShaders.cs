/*
 * Provides pipeline states that render object identifiers. Three vertex shader entry points from
 * ObjectIDVS.fx (single, per-attribute and instanced) all share one ObjectID pixel shader. Each
 * method returns a pipeline state and, through its out parameter, a binding context that describes
 * the vertex input the caller's geometry must match. Dispose disposes all four shaders.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    [ShaderCollection("Object ID", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public sealed class ObjectIDShaders : IDisposable
    {
        const string baseVS = "/fx/base/VS/";
        const string basePS = "/fx/base/PS/";

        [ShaderDescriptor(baseVS +"/ObjectIDVS.fx", "VS_Single", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext singleVS;

        [ShaderDescriptor(baseVS + "/ObjectIDVS.fx", "VS_Attribute", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext attributeVS;

        [ShaderDescriptor(baseVS + "/ObjectIDVS.fx", "VS_Instanced", ShaderByteCodeType.VertexShader)]
        VertexShaderWithBindingContext instancedVS;

        [ShaderDescriptor(basePS + "/ObjectID.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        /// <summary>
        /// Because the pixel shader is shared, the methods differ only in which vertex shader and
        /// which binding context they hand out.
        /// </summary>
        public PipelineState Single(out GeometryBindingContext bindingContext)
        {
            bindingContext = singleVS.BindingContext;
            return PipelineState.VSPS(singleVS.VertexShader, ps);
        }

        public PipelineState AttributeObject(out GeometryBindingContext bindingContext)
        {
            bindingContext = attributeVS.BindingContext;
            return PipelineState.VSPS(attributeVS.VertexShader, ps);
        }

        public PipelineState InstancedConstantColor(out GeometryBindingContext bindingContext)
        {
            bindingContext = singleVS.BindingContext;
            return PipelineState.VSPS(instancedVS.VertexShader, ps);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref attributeVS);
            Utilities.SafeDispose(ref singleVS);
            Utilities.SafeDispose(ref instancedVS);
            Utilities.SafeDispose(ref ps);
        }
    }
}
