/*
 * Holds the one compute shader built from MoveVertex.fx, registered under "Offset Vertex" with
 * shared storage preferred; CS returns it as is and Dispose releases it.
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
    [ShaderCollection("Offset Vertex", SchaderCollectionStorage.PreferShared)]
    public class OffsetVertexShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/MoveVertex.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs = null;

		public void Dispose()
		{
            Utilities.SafeDispose(ref cs);
		}

        public ComputeShaderResource CS() { return cs; }

    }
}
