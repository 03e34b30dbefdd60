/*
 * Outcome of decoding one frame: Success is 0, which is also the default, and Fail is explicitly
 * -1.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
    public enum FrameDecodeResult {
        Success, Fail = -1
    }
}
