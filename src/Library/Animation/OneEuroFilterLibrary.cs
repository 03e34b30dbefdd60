/*
 * Runs OneEuroFilter smoothing on a float, a Vector2 or a Vector3, with one filter per component.
 * Each call first copies the cutoff inputs into a properties object owned by the class. On the
 * first call or on reset it builds the filters from that object; otherwise it steps them with a
 * rate derived from the time since the last step. Calls where the time has not moved leave the
 * filters untouched and return their current output.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Maths.Filters;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

using SharpDX;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class OneEuroFilterLibrary
    {
        OneEuroFilterProperties properties = new OneEuroFilterProperties();
        OneEuroFilter filter;

        TimeSpan lastTime;

        [Metadata("flt.library.base.animation.oneeurofilter", "OneEuroFilter", "Animation", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float Filter([Time]TimeSpan time, float input,
            float delay = 1f, float minimumCutoff = 1f, float slopeCutoff = 0.7f, float derivativeCutoff = 1f,
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            // The cutoffs are written before the reset check so that filters built on this call
            // are constructed from this frame's values.
            properties.DerivativeCutoff = derivativeCutoff;
            properties.MinimumCutoff = minimumCutoff;
            properties.SlopeCutoff = slopeCutoff;

            if (reset || filter == null)
            {
                // Construction does not feed the input; this call returns input directly, and the
                // filter first sees a sample on a later call with a nonzero time step.
                filter = new OneEuroFilter(properties);
                lastTime = time;
                return input;
            }

            var deltaTime = time - lastTime;
            // A zero time step would make the rate 1 divided by 0, so such calls skip stepping and
            // leave lastTime as it is; the output is the last filtered value.
            if (deltaTime.TotalSeconds != 0d)
            {
                // The rate passed to Step is the call rate scaled by delay: a 0.02 second step
                // gives 50, and delay 2 passes 100.
                var frequency = 1f / (float)deltaTime.TotalSeconds;
                filter.Step(input, frequency * delay);
                lastTime = time;
                return filter.CurrentValue;
            }

            return filter.CurrentValue;
        }
    }

    [Stateful]
    [ComVisible(false)]
    public class OneEuroFilterLibrary2
    {
        OneEuroFilterProperties properties = new OneEuroFilterProperties();
        OneEuroFilter filterx;
        OneEuroFilter filtery;

        TimeSpan lastTime;

        [Metadata("flt.library.base.animation.oneeurofilter2", "OneEuroFilter", "Animation", SubCategory = "Vector2", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public Vector2 Filter([Time]TimeSpan time, Vector2 input,
            float delay = 1f, float minimumCutoff = 1f, float slopeCutoff = 0.7f, float derivativeCutoff = 1f,
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            properties.DerivativeCutoff = derivativeCutoff;
            properties.MinimumCutoff = minimumCutoff;
            properties.SlopeCutoff = slopeCutoff;

            // filterx stands for both filters, since they are only created together here.
            if (reset || filterx == null)
            {
                filterx = new OneEuroFilter(properties);
                filtery = new OneEuroFilter(properties);

                lastTime = time;
                return input;
            }

            var deltaTime = time - lastTime;
            // Both components share one time step and one rate, so x and y are stepped together or
            // not at all.
            if (deltaTime.TotalSeconds != 0d)
            {
                var frequency = 1f / (float)deltaTime.TotalSeconds;

                filterx.Step(input.X, frequency * delay);
                filtery.Step(input.Y, frequency * delay);
                lastTime = time;
                return new Vector2(filterx.CurrentValue, filtery.CurrentValue);
            }
            return new Vector2(filterx.CurrentValue, filtery.CurrentValue);
        }
    }

    [Stateful]
    [ComVisible(false)]
    public class OneEuroFilterLibrary3
    {
        OneEuroFilterProperties properties = new OneEuroFilterProperties();

        OneEuroFilter filterx;
        OneEuroFilter filtery;
        OneEuroFilter filterz;

        TimeSpan lastTime;

        [Metadata("flt.library.base.animation.oneeurofilter3", "OneEuroFilter", "Animation", SubCategory = "Vector3", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public Vector3 Filter([Time]TimeSpan time, Vector3 input,
            float delay = 1f, float minimumCutoff = 1f, float slopeCutoff = 0.7f, float derivativeCutoff = 1f,
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            properties.DerivativeCutoff = derivativeCutoff;
            properties.MinimumCutoff = minimumCutoff;
            properties.SlopeCutoff = slopeCutoff;

            // All three filters are created together, so checking filterx is enough.
            if (reset || filterx == null)
            {
                filterx = new OneEuroFilter(properties);
                filtery = new OneEuroFilter(properties);
                filterz = new OneEuroFilter(properties);

                lastTime = time;

                return input;
            }

            var deltaTime = time - lastTime;
            // Same zero-step guard as the float version; all three components step together or
            // none do.
            if (deltaTime.TotalSeconds != 0d)
            {
                var frequency = 1f / (float)deltaTime.TotalSeconds;

                filterx.Step(input.X, frequency * delay);
                filtery.Step(input.Y, frequency * delay);
                filterz.Step(input.Z, frequency * delay);

                lastTime = time;
                return new Vector3(filterx.CurrentValue, filtery.CurrentValue, filterz.CurrentValue);
            }
            return new Vector3(filterx.CurrentValue, filtery.CurrentValue, filterz.CurrentValue);
        }
    }
}
