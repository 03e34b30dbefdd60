/*
 * Holds the two SplitPlane.fx compute variants, compiled with RESET_GENERATION set to zero or one,
 * and releases both in Dispose.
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
    public class SplitPlaneShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/SplitPlane.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("RESET_GENERATION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs = null;

		public void Dispose()
		{
            Utilities.SafeDisposeAll(cs);
		}

        /// <summary>
        /// True returns cs[1] and false returns cs[0], matching the flag's two variants.
        /// </summary>
        public ComputeShaderResource CS(bool reset) { return reset ? cs[1] : cs[0]; }

    }
}
