/*
 * Groups the GPU programs of a histopyramid. It holds two compute kernels from one effect file,
 * one generating counts and one generating offsets, and two vertex–geometry–pixel shader sets: one
 * renders points into a volume and one writes particle indices. Each field is described by a
 * ShaderDescriptor attribute giving the effect path, entry point and stage. The class only hands
 * these resources out and releases them.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Histopyramids")]
    [ComVisible(false)]
    public class HistoPyramidShaders : IDisposable
    {
        /// <summary>
        /// Compute entry CS_GenerateCount, returned unchanged by Count(); Offsets() does the same
        /// for CS_GenerateOffsets below.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//histopyramid/HistoPyramid3.fx", "CS_GenerateCount", ShaderByteCodeType.ComputeShader)] private ComputeShaderResource generateCount;
        public ComputeShaderResource Count()
        {
            return generateCount;
        }

        [ShaderDescriptor("/fx/algorithms//histopyramid/HistoPyramid3.fx", "CS_GenerateOffsets", ShaderByteCodeType.ComputeShader)] private ComputeShaderResource generateOffsets;
        public ComputeShaderResource Offsets()
        {
            return generateOffsets;
        }

        /// <summary>
        /// The three stages from RenderPointsToVolume.fx are only used together, bundled by
        /// RenderPointsPipeline().
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//histopyramid/RenderPointsToVolume.fx", "VS", ShaderByteCodeType.VertexShader)] private VertexShaderResource renderPointsVS;
        [ShaderDescriptor("/fx/algorithms//histopyramid/RenderPointsToVolume.fx", "GS", ShaderByteCodeType.GeometryShader)] private GeometryShaderResource renderPointsGS;
        [ShaderDescriptor("/fx/algorithms//histopyramid/RenderPointsToVolume.fx", "PS", ShaderByteCodeType.PixelShader)] private PixelShaderResource renderPointsPS;

        [ShaderDescriptor("/fx/algorithms//histopyramid/WriteParticleIndices3.fx", "VS", ShaderByteCodeType.VertexShader)] private VertexShaderResource writeIndicesVS;
        [ShaderDescriptor("/fx/algorithms//histopyramid/WriteParticleIndices3.fx", "GS", ShaderByteCodeType.GeometryShader)] private GeometryShaderResource writeIndicesGS;
        [ShaderDescriptor("/fx/algorithms//histopyramid/WriteParticleIndices3.fx", "PS", ShaderByteCodeType.PixelShader)] private PixelShaderResource writeIndicesPS;

        /// <summary>
        /// Builds a PipelineState from the three render-points stages on each call; this class
        /// keeps no pipeline object of its own.
        /// </summary>
        public PipelineState RenderPointsPipeline()
        {
            return PipelineState.VS_GS_PS(renderPointsVS, renderPointsGS, renderPointsPS);
        }

        public PipelineState WriteIndices()
        {
            return PipelineState.VS_GS_PS(writeIndicesVS, writeIndicesGS, writeIndicesPS);
        }

        /// <summary>
        /// Releases all eight shader resources through Utilities.SafeDispose, which takes each
        /// field by reference.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.generateCount);
            Utilities.SafeDispose(ref this.generateOffsets);

            Utilities.SafeDispose(ref this.renderPointsVS);
            Utilities.SafeDispose(ref this.renderPointsGS);
            Utilities.SafeDispose(ref this.renderPointsPS);

            Utilities.SafeDispose(ref this.writeIndicesVS);
            Utilities.SafeDispose(ref this.writeIndicesGS);
            Utilities.SafeDispose(ref this.writeIndicesPS);
        }
    }
}
