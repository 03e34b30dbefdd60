/*
 * Holds two compute shader variants built from the same effect file and entry point. The second
 * variant is compiled with STORE_ID_VOLUME defined as 1. The two accessors return the held
 * resources directly, and Dispose frees both.
 */
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection(name: "Distance field generators")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DistanceFieldGeneratorShaders : IDisposable
    {
        [ShaderDescriptor(@"/fx/algorithms//distancefields/SignedDistanceField_RayTriangle.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs;

        /// <summary>
        /// The source and entry point are the same as for cs, so this macro is the only thing that
        /// sets the two variants apart.
        /// </summary>
        [ShaderMacro("STORE_ID_VOLUME", "1")]
        [ShaderDescriptor(@"/fx/algorithms//distancefields/SignedDistanceField_RayTriangle.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs_id;

        public ComputeShaderResource ShaderPosition()
        {
            return this.cs;
        }

        public ComputeShaderResource ShaderPositionId()
        {
            return this.cs_id;
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.cs);
            Core.Utilities.SafeDispose(ref this.cs_id);
        }
    }
}
