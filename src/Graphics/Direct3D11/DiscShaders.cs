/*
 * Holds the disc shader stages compiled from one effect file and combines them into pipeline
 * states. One vertex shader and one hull shader are shared by every pipeline. The domain, geometry
 * and pixel stages are arrays that are read at index 0 or 1 according to the clipping flag.
 * GetPipeline and GetPipelineRGBA differ only in the domain shader; the RGBA variant is compiled
 * with COLOR_RGBA defined as 1.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class DiscShaders : IDisposable
    {
        const string shader = "/fx/scene/misc/DiscRenderer.fx";

        [ShaderDescriptor(shader, "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs;

        [ShaderDescriptor(shader, "HS", ShaderByteCodeType.HullShader)]
        HullShaderResource hs;

        /// <summary>
        /// The pipeline getters read this at index 0 or 1, depending on the clipping flag.
        /// </summary>
        [ShaderDescriptor(shader, "DS", ShaderByteCodeType.DomainShader)]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.ZeroOne)]
        DomainShaderResource[] ds;

        [ShaderDescriptor(shader, "DS", ShaderByteCodeType.DomainShader)]
        [ShaderMacro("COLOR_RGBA", "1")]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.ZeroOne)]
        DomainShaderResource[] ds_rgba;

        [ShaderDescriptor(shader, "GS", ShaderByteCodeType.GeometryShader)]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.ZeroOne)]
        GeometryShaderResource[] gs;

        [ShaderDescriptor(shader, "PS", ShaderByteCodeType.PixelShader)]
        [ShaderBoolMacro("ENABLE_CLIPPING", ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps;

        /// <summary>
        /// Releases every stage, including all entries of each variant array.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref vs);
            Utilities.SafeDispose(ref hs);
            Utilities.SafeDisposeAll(ds);
            Utilities.SafeDisposeAll(ds_rgba);
            Utilities.SafeDisposeAll(gs);
            Utilities.SafeDisposeAll(ps);
        }

        public struct ShaderSelectionOptions
        {
            public bool EnableRadiusCurve;
            public bool EnableColorCurve;
            public bool EnableClipping;
        }

        public PipelineState GetPipeline(ref ShaderSelectionOptions options)
        {
            // In this method only EnableClipping affects the choice: false picks entry 0 of each
            // array and true picks entry 1.
            var clippingIndex = 0x0;
            if (options.EnableClipping) clippingIndex |= 0x1;

            return new PipelineState(vs, hs, ds[clippingIndex], gs[clippingIndex], ps[clippingIndex]);
        }

        public PipelineState GetPipelineRGBA(ref ShaderSelectionOptions options)
        {
            var clippingIndex = 0x0;
            if (options.EnableClipping) clippingIndex |= 0x1;

            // Uses the same geometry and pixel variants as GetPipeline, so only the domain stage
            // differs.
            return new PipelineState(vs, hs, ds_rgba[clippingIndex], gs[clippingIndex], ps[clippingIndex]);
        }
    }
}
