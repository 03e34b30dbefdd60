/*
 * Per-frame float operators that carry a value from one call to the next. FloatAnimations provides
 * an accumulator, a frame-to-frame difference, a smoothing filter and a sample-and-hold.
 * FloatTimeAnimations provides time-driven accumulators. Within each class, every method shares
 * the same first flag and state field, so calling two of them on one instance mixes their state.
 * FloatTimeAnimations also remembers the time of the previous call and advances its state by the
 * difference to the current time.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class FloatAnimations
    {
        private bool first = true;
        private float state;

        [Metadata("flt.library.base.animation.plusequal", "+=", "Animation", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public float PlusEqual([Core.Attributes.Default(true)]bool enabled,
            float initial, float input,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset)
        {
            if (enabled) 
            { 
                state += input;
            }

            // Reset is applied after the increment, so on a reset frame the output is exactly
            // initial and that frame's input is dropped; the first call likewise returns initial.
            if (reset || first)
            {
                state = initial;
                first = false;
            }

            return state;
        }

        [Metadata("flt.library.base.animation.framedifference", "FrameDifference", "Animation", Author = "Seldavik", Help = "Increments by a fixed amount every frame")]
        [Slicewise(false), Operator(false)]
        public float FrameDifference(float input)
        {
            // The first call has no previous value and returns 0. Afterwards the result is the
            // current input minus the previous one, e.g. 3 then 5 gives 2.
            if (first)
            {
                first = false;
                state = input;
                return 0;
            }

            var difference = input - state;
            state = input;
            return difference;
        }

        [Metadata("flt.library.base.animation.iir", "IIR", "Animation", Author = "Seldavik", Help = "IIR filter, lerps with previous frame value")]
        [Slicewise(false), Operator(false)]
        public float IIR(float input, float amount = 0.5f)
        {
            if (first) 
            { 
                first = false;
                state = input;
            }
            else 
            {
                // Lerps from the new input toward the previous state: amount 0 passes input
                // straight through and amount 1 freezes the state. With state 0, input 10 and
                // amount 0.25, the result is 7.5.
                state = MathUtil.Lerp(input, state, amount);
            }
        

            return state;
        }

        [Metadata("flt.library.base.animation.keep", "Keep", "Animation", Author = "Seldavik", Help = "Keeps a copy of the value if element is pressed")]
        [Slicewise(false), Operator(false)]
        public float Keep(float input, [BoolBehaviour(BoolBehaviour.Press)]bool keep)
        {
            // The first call always captures input, so the output is defined before keep is ever
            // pressed.
            if (first)
            {
                first = false;
                state = input;
            }
            else if(keep)
            {
                state = input;
            }

            return state;
        }
    }

    [Stateful]
    [ComVisible(false)]
    public class FloatTimeAnimations
    {
        private bool first = true;
        private float lastTime;
        private float state;

        [Metadata("flt.library.base.animation.stopwatch", "Stopwatch", "Animation", Author = "Seldavik", Help = "Stopwatch animation, uses system time")]
        [Slicewise(false), Operator(false)]
        public float Stopwatch([SeldaVik.Runtime.Attributes.Time]float time, 
            bool enabled = true, float speed = 1f,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset = false)
        {
            // The first call and reset start the elapsed value at 0; a time step is only added on
            // later calls.
            if (reset || first)
            {
                state = 0;
                first = false;
            }
            else if (enabled)
            {
                var delta = time - lastTime;

                state += delta * speed;
            }

            // lastTime is updated on disabled frames too, so time spent disabled is not added when
            // counting resumes.
            lastTime = time;

            return state;
        }

        [Metadata("flt.library.base.animation.lfo", "LFO", "Animation", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        public float LFO([Runtime.Attributes.Time] float time, [SeldaVik.Core.Attributes.Default(true)]bool enabled,
            [SeldaVik.Core.Attributes.Default(1f)]float period, bool reverse,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset, out int cycles)
        {
            // Reset and the first call return phase 0 with 0 cycles and record the time, so the
            // next step is measured from here.
            if (reset || first)
            {
                state = 0;
                first = false;
                cycles = 0;
                lastTime = time;
                return 0;
            }

            if (enabled)
            {
                var delta = time - lastTime;
                // The time step is scaled by 1 over period, turning seconds into cycles: with
                // period 2, a 0.5 step advances the phase by 0.25.
                var frequency = 1f / period;
                delta = delta * frequency;

                if(reverse)
                {
                    state -= delta;
                }
                else
                {
                    state += delta;
                }
            }

            // The output is the phase wrapped into the range 0 to 1. A phase of
            // -0.25 gives 0.75.
            var result = Convert.ToSingle(state - Math.Floor(state));

            // cycles is the whole part of the phase truncated toward zero, so a phase of -1.25
            // gives -1 cycles while the output is 0.75.
            cycles = ((int)Math.Truncate(state));

            // Stored on disabled frames as well, so re-enabling does not jump by the paused time.
            lastTime = time;

            return result;
        }
    }
}
