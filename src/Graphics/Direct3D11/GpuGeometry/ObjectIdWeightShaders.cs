/*
 * Loads two compute entry points from one effect file into a collection that prefers shared
 * storage. ObjectIdToWeight takes the face kernel or the vertex kernel depending on its PerFace
 * flag.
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
    /// <summary>
    /// Provides two entry points from the same file: CS_Vertex writes per-vertex weights and
    /// CS_Face writes per-index weights.
    /// </summary>
    [ShaderCollection("ObjectId to weight", SchaderCollectionStorage.PreferShared)]
    public class ObjectIdWeightShaders : IDisposable
    {
        /// <summary>
        /// Both fields use the same file and differ only in the entry point name.
        /// </summary>
        [ShaderDescriptor("/fx/modifiers/ObjectIdWeight.fx", "CS_Vertex", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_vertex = null;
        [ShaderDescriptor("/fx/modifiers/ObjectIdWeight.fx", "CS_Face", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_face = null;
        
		public void Dispose()
		{
            Utilities.SafeDispose(ref cs_vertex);
            Utilities.SafeDispose(ref cs_face);
		}

        /// <summary>
        /// The accessors return the fields directly, without any null check.
        /// </summary>
        public ComputeShaderResource CS_Vertex() { return cs_vertex; }
        public ComputeShaderResource CS_Face() { return cs_face; }

    }
}
