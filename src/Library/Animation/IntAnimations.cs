/*
 * Counts frames while enabled and outputs either the count itself or a pulse every period frames;
 * both methods share the one state counter.
 */
using System.Runtime.InteropServices;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class IntAnimations
    {
        private int state;

        [Metadata("flt.library.base.animation.frameindex", "FrameIndex", "Animation", Author = "Seldavik", Help = "Count amount of frames since last reset")]
        [Slicewise(false), Operator(false)]
        public int FrameIndex([BoolBehaviour(BoolBehaviour.Toggle)] bool enabled,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset)
        {
            if (enabled)
            {
                state++;
            }

            // Reset runs after the increment, so a reset frame outputs 0 even when enabled.
            if (reset)
            {
                state = 0;
            }

            return state;
        }

        [Metadata("flt.library.base.animation.framebang", "FrameBang", "Animation", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public bool FrameBang([BoolBehaviour(BoolBehaviour.Toggle)] bool enabled,
            [BoolBehaviour(BoolBehaviour.Toggle)] int period,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset)
        {
            if (enabled)
            {
                state++;
            }

            if (reset)
            {
                state = 0;
            }

            // A period of zero or less makes the output true on every call.
            if (period <= 0)
            {
                return true;
            }

            // True when the count is a multiple of period: with period 3, counts 0, 3 and 6 give
            // true, so a reset frame also fires.
            var remainder = state % period;

            return remainder == 0;
        }
    }
}
