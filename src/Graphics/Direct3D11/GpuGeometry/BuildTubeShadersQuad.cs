/*
 * Follows the same layout as the triangle-tube set but is compiled from BuildTubeQuad.fx: three
 * arrays, one per TUBE_RESOLUTION of 3, 4 and 6, each split by the PRESERVE_OLD_FACE flag into two
 * variants. The accessors index those arrays with no null check, so they assume the arrays were
 * filled first.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class BuildTubeShadersQuad : IDisposable
    { 
        // peripheral resolusion = 3
        [ShaderDescriptor("/fx/modifiers/BuildTubeQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("TUBE_RESOLUTION", "3")]
        private ComputeShaderResource[] cs3 = null;

        [ShaderDescriptor("/fx/modifiers/BuildTubeQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("TUBE_RESOLUTION", "4")]
        private ComputeShaderResource[] cs4 = null;

        [ShaderDescriptor("/fx/modifiers/BuildTubeQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("TUBE_RESOLUTION", "6")]
        private ComputeShaderResource[] cs6 = null;

        /// <summary>
        /// Disposes the variants of all three resolutions, handing each array to SafeDisposeAll.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs3);
            Utilities.SafeDisposeAll(cs4);
            Utilities.SafeDisposeAll(cs6);
        }

        /// <summary>
        /// Index 0 is returned for false and index 1 for true, so CS6(false) yields cs6[0].
        /// </summary>
        public ComputeShaderResource CS3(bool preserveFace) { return cs3[preserveFace ? 1 : 0]; }
        public ComputeShaderResource CS4(bool preserveFace) { return cs4[preserveFace ? 1 : 0]; }
        public ComputeShaderResource CS6(bool preserveFace) { return cs6[preserveFace ? 1 : 0]; }
    }
}
