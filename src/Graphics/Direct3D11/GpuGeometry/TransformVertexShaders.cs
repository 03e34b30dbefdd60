/*
 * Keeps two compute shaders under the "Transform vertex" collection: the vertex transform from
 * TransformVertex.fx and the lat-long-to-spherical conversion from LatLongToSpherical.fx. Each has
 * its own accessor, and Dispose releases both.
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
    [ShaderCollection("Transform vertex", SchaderCollectionStorage.PreferShared)]
    public class TransformVertexShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/TransformVertex.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs = null;

        [ShaderDescriptor("/fx/modifiers/LatLongToSpherical.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_latlong = null;
        
		public void Dispose()
		{
            Utilities.SafeDispose(ref cs);
            Utilities.SafeDispose(ref cs_latlong);
		}

        public ComputeShaderResource CS() { return cs; }
        /// <summary>
        /// Independent of CS(), so a caller picks whichever pass it needs.
        /// </summary>
        public ComputeShaderResource CS_LatLong() { return cs_latlong; }

    }
}
