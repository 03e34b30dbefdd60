/*
 * Groups the BuildTube.fx compute shader variants that differ by tube resolution (3, 4 or 6) and
 * by the PRESERVE_OLD_FACE flag, so a caller can fetch one compiled variant by resolution and
 * flag. Each field is an array holding the flag's variants. The accessors index into it directly,
 * so the arrays must be filled before any CS call.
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
    public class BuildTubeShaders : IDisposable
    { 
        // peripheral resolusion = 3
        [ShaderDescriptor("/fx/modifiers/BuildTube.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("TUBE_RESOLUTION", "3")]
        private ComputeShaderResource[] cs3 = null;

        [ShaderDescriptor("/fx/modifiers/BuildTube.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("TUBE_RESOLUTION", "4")]
        private ComputeShaderResource[] cs4 = null;

        [ShaderDescriptor("/fx/modifiers/BuildTube.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PRESERVE_OLD_FACE", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderMacro("TUBE_RESOLUTION", "6")]
        private ComputeShaderResource[] cs6 = null;

        /// <summary>
        /// Releases every variant of all three resolutions through SafeDisposeAll.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs3);
            Utilities.SafeDisposeAll(cs4);
            Utilities.SafeDisposeAll(cs6);
        }

        /// <summary>
        /// The flag picks the slot: false reads index 0 and true reads index 1, so CS3(true)
        /// returns cs3[1].
        /// </summary>
        public ComputeShaderResource CS3(bool preserveFace) { return cs3[preserveFace ? 1 : 0]; }
        public ComputeShaderResource CS4(bool preserveFace) { return cs4[preserveFace ? 1 : 0]; }
        public ComputeShaderResource CS6(bool preserveFace) { return cs6[preserveFace ? 1 : 0]; }
    }
}
