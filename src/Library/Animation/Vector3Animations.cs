/*
 * Vector3 versions of the accumulator, frame difference and sample-and-hold operators. All three
 * methods share one first flag and one state vector, so one instance should back only one of them.
 */
using System.Runtime.InteropServices;

using SharpDX;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class Vector3Animations
    {
        private bool first = true;
        private Vector3 state = Vector3.Zero;

        [Metadata("flt.library.base.animation.plusequal3", "+=", "Animation", SubCategory = "Vector3", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public Vector3 PlusEqual([Core.Attributes.Default(true)]bool enabled,
            Vector3 initial, Vector3 input,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset)
        {
            if (enabled)
            {
                state += input;
            }

            // Reset runs after the addition, so a reset frame and the first call both output
            // exactly initial, and that frame's input is not added.
            if (reset || first)
            {
                state = initial;
                first = false;
            }

            return state;
        }

        [Metadata("flt.library.base.animation.framedifference3", "FrameDifference", "Animation", SubCategory = "Vector3", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public Vector3 FrameDifference(Vector3 input)
        {
            // The first call returns zero since there is no previous vector. Afterwards the result
            // is the per-component change, e.g. (1, 2, 3) then (2, 2, 5) gives (1, 0, 2).
            if (first)
            {
                first = false;
                state = input;
                return Vector3.Zero;
            }

            var difference = input - state;
            state = input;
            return difference;
        }

        [Metadata("flt.library.base.animation.keep3", "Keep", "Animation", SubCategory = "Vector3", Author = "Seldavik", Help = "Keeps a copy of the value if element is pressed")]
        [Slicewise(false), Operator(false)]
        public Vector3 Keep(Vector3 input, [BoolBehaviour(BoolBehaviour.Press)]bool keep)
        {
            // The first call captures input, so the held value is defined before keep is pressed.
            if (first)
            {
                first = false;
                state = input;
            }
            else if (keep)
            {
                state = input;
            }
 

            return state;
        }
    }
}
