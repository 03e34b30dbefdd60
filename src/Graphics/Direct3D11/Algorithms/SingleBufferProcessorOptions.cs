/*
 * Settings for a compute pass over one buffer: the shader, group size, input count, output stride
 * and an IgnoreData switch.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Algorithms {
    public struct SingleBufferProcessorOptions {
        public int OutputStride;
        public ComputeShaderResource ComputeShader;
        public int GroupSize;
        public int InputCount;
        public bool IgnoreData;
    }
}
