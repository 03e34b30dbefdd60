/*
 * Write access for raw buffers. Readonly is value 0 and the default.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum RawBufferWriteMode {
        Readonly, StreamOutput, UnorderedView
    }

}
