/*
 * Keeps one compute shader variant per VolumeNoiseMode value, built from one effect file with
 * OPERATION_MODE set by the ShaderEnumMacroRange attribute. GetShader indexes the array by the
 * mode's integer value.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Iq noise volume")]
    [ComVisible(false)]
    public class iqNoiseVolumeShaders : IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//volumes/iqFbm_Volume.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("OPERATION_MODE", typeof(VolumeNoiseMode))]
        private ComputeShaderResource[] cs;

        public ComputeShaderResource GetShader(VolumeNoiseMode mode)
        {
            return cs[(int)mode];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(this.cs);
        }
    }

}
