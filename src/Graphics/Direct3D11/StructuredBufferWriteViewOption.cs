/*
 * Structured buffer write view kinds: plain, append or counter. Default is value 0.
 */
namespace SeldaVik.Graphics.Direct3D11 {
    public enum StructuredBufferWriteViewOption {
        Default, Append, Counter
    }
}
