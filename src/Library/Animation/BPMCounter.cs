/*
 * Turns a running time input into a beat counter. Each call converts the time elapsed since the
 * previous call into beats at the given tempo and adds them to a fractional phase. The whole part
 * of the phase is reported as the count, and onBeat fires on the call where that whole part
 * changes.
 */
namespace SeldaVik.Library.Animation
{
    using System;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Stateful]
    public class BPMCounter
    {
        float lastTime;
        float state = 0;
        private bool first = true;
        int lastCounter;
        int counter;
        [Metadata("flt.library.base.animation.bpmcounter", "BpmCounter", "Animation",
            Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public void LFO([Time]float time, 
            [Default(true)]bool enabled,
            [Default(true)]bool sendBeat,
            [Default(120)] int bpm,
            [BoolBehaviour(BoolBehaviour.Press)] bool reset,
            out int count, out bool onBeat)
        {
            // The first call and any reset only record the time and zero the phase, so no beats
            // accrue for time before this point.
            if (reset || first)
            {
                state = 0;
                first = false;
                counter = 0;
                lastTime = time;
                count = 0;
                onBeat = false;
            }
            else
            {
                if (enabled)
                {
                    // At 120 bpm the period is 0.5 s and freq is 2, so 0.25 s of elapsed time adds
                    // 0.5 beats to the phase.
                    var period = 60f / bpm;
                    var deltaTime = time - lastTime;
                    var freq = 1f / period;
                    deltaTime = deltaTime * freq;
                    state = state + deltaTime;
                }
                var abs = Convert.ToSingle(Math.Abs(state - Math.Truncate(state)));
                counter = (int)Math.Truncate(state);

                // Updated even while disabled, so time spent disabled is skipped rather than
                // counted once enabled again.
                lastTime = time;

                count = counter;
                onBeat = (counter != lastCounter ) && sendBeat;
            }

            // Set after either branch, so after a reset the next beat is detected against a count
            // of zero.
            lastCounter = counter;
        }
    }
}
