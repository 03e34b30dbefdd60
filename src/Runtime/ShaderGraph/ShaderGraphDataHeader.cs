/*
 * Fixed layout of four integers giving two buffer slots and the sizes of the shader byte code and
 * the hidden buffer.
 */
namespace SeldaVik.Runtime.ShaderGraph
{
    public struct ShaderGraphDataHeader
    {
        public int HiddenBufferSlot;
        public int NoiseBufferSlot;
        public int ShaderByteCodeSize;
        public int HiddenBufferSize;
    }
}
