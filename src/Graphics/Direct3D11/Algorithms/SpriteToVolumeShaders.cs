/*
 * Supplies the shaders that PointToVolume uses. These are a blur compute shader and a vertex,
 * geometry and pixel shader trio from the point-list-to-volume effect file, which Render combines
 * into one pipeline state.
 */
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection(name: "Sprites to volume")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SpriteToVolumeShaders : IDisposable
    {
        [ShaderDescriptor(@"/fx/algorithms//distancefields/BlurVolume.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource cs_blur;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/PointListToVolume.fx", "VS", ShaderByteCodeType.VertexShader)]
        VertexShaderResource vs;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/PointListToVolume.fx", "GS", ShaderByteCodeType.GeometryShader)]
        GeometryShaderResource gs;

        [ShaderDescriptor(@"/fx/algorithms//distancefields/PointListToVolume.fx", "PS", ShaderByteCodeType.PixelShader)]
        PixelShaderResource ps;

        public ComputeShaderResource Blur()
        {
            return cs_blur;
        }

        /// <summary>
        /// Render combines the three splatting shaders loaded through the descriptor attributes
        /// above.
        /// </summary>
        public PipelineState Render()
        {
            return PipelineState.VS_GS_PS(vs, gs, ps);
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.cs_blur);
        }
    }
}
