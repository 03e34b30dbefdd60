/*
 * Wraps the single SlicePlane.fx compute shader, which has no macro variants; CS hands back the
 * field unchanged and Dispose releases it.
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
    public class SlicePlaneShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/SlicePlane.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs = null;
        
		public void Dispose()
		{
            Utilities.SafeDispose(ref cs);
		}

        public ComputeShaderResource CS() { return cs; }

    }
}
