/*
 * Keeps one ProjectUVPlanar.fx compute variant per PlaneAxis value, each compiled with PLANE_MODE
 * set from that enum's range, and releases them together.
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
    [ShaderCollection("Planar UV Project", SchaderCollectionStorage.PreferShared)]
    public class PlanarProjectUVShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/ProjectUVPlanar.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("PLANE_MODE", typeof(PlaneAxis))]
        private ComputeShaderResource[] cs = null;

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }

        /// <summary>
        /// The axis cast to int is the array index, so the variant order follows the enum's values.
        /// </summary>
        public ComputeShaderResource CS(PlaneAxis axis) { return cs[(int)axis]; }
    }
}
