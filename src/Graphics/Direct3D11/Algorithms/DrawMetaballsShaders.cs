/*
 * Holds the two compute entry points of the metaballs-to-volume effect file, exposed as Blob and
 * Cubic so a caller can choose the field shape for each dispatch. Both are loaded through their
 * descriptor attributes and disposed together.
 */
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection(name: "Metaballs to volume")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DrawMetaballsShaders : IDisposable
    {
        [ShaderDescriptor(@"/fx/algorithms//distancefields/MetaBallsToVolume.fx", "CSBlob", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs_blob;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/MetaBallsToVolume.fx", "CS_Cubic", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs_cubic;

        public ComputeShaderResource Blob()
        {
            return this.cs_blob;
        }

        public ComputeShaderResource Cubic()
        {
            return this.cs_cubic;
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.cs_blob);
            Core.Utilities.SafeDispose(ref this.cs_cubic);
        }
    }
}
