/*
 * Holds four compute shader resources for dispatch-call generation and quad triangulation, each
 * field tagged with a ShaderDescriptor naming its effect file, entry point and shader stage.
 * Nothing in the class assigns the fields. The getters return whatever the fields currently hold,
 * and Dispose releases all four by reference through Utilities.SafeDispose.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders
{
    public class BaseShaders:IDisposable
    {
        /// <summary>
        /// These two entries share one effect file and differ only in entry point; the second is
        /// the index-only variant.
        /// </summary>
        [ShaderDescriptor("/fx/modifiers/GenerateDispatchCalls.fx", "CS_GenerateDispatchCalls", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource generateDispatchCalls;

        [ShaderDescriptor("/fx/modifiers/GenerateDispatchCalls.fx", "CS_GenerateDispatchCalls_IndexOnly", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource generateDispatchCallsIndex;

        /// <summary>
        /// The quad triangulation pass and its index-count update both come from
        /// TriangulateQuad.fx.
        /// </summary>
        [ShaderDescriptor("/fx/modifiers/TriangulateQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource triangulateQuad;

        [ShaderDescriptor("/fx/modifiers/TriangulateQuad.fx", "CS_UpdateIndexCount", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource quadUpdateIndex;

        public ComputeShaderResource GenerateDispatchCalls()
        {
            return generateDispatchCalls;
        }

        public ComputeShaderResource GenerateDispatchCallsIndex()
        {
            return generateDispatchCallsIndex;
        }

        public ComputeShaderResource TriangulateQuad()
        {
            return triangulateQuad;
        }

        public ComputeShaderResource UpdateIndexCount()
        {
            return quadUpdateIndex;
        }

        public void Dispose()
        {
            // Passing the fields by reference lets SafeDispose act on the stored field itself
            // rather than a copy of the reference.
            Utilities.SafeDispose(ref generateDispatchCalls);
            Utilities.SafeDispose(ref generateDispatchCallsIndex);
            Utilities.SafeDispose(ref triangulateQuad);
            Utilities.SafeDispose(ref quadUpdateIndex);
        }
    }
}
