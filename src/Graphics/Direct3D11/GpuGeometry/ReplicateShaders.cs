/*
 * Gathers the two compute shaders of the Replicate collection from the same effect file, one for
 * vertices and one for indices. The attributes tell the shader factory where to load each one, and
 * the collection prefers shared storage.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    using System;
    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;

    [ShaderCollection("Replicate",SchaderCollectionStorage.PreferShared)]
    public class ReplicateShaders : IDisposable
    {

        [ShaderDescriptor("/fx/modifiers/Replicate.fx", "CS_Vertices", ShaderByteCodeType.ComputeShader)]
        public ComputeShaderResource cs_vertices;

        [ShaderDescriptor("/fx/modifiers/Replicate.fx", "CS_Indices", ShaderByteCodeType.ComputeShader)]
        public ComputeShaderResource cs_indices;

        public void Dispose()
        {
            // Both fields are released through the same helper, which takes each by reference.
            Utilities.SafeDispose(ref cs_vertices);
            Utilities.SafeDispose(ref cs_indices);
        }
    }


}
