/*
 * Sizing and view options for a GPU array: maximum capacity, current element count, write view
 * option and counter kind.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct GpuArrayDescription {
        public int MaxElementCount;
        public StructuredBufferWriteViewOption WriteViewOption;
        public GpuArrayCounterKind CounterKind;
        public int ElementCount;
    }
}
