/*
 * Smooths a float or a Vector3 toward its input over time with one LinearFilter per component,
 * stepping each filter by the seconds elapsed since the previous call. The filters are created on
 * the first call or on reset, seeded with the current input so the output starts without a jump.
 * The 3d version keeps three independent filters that share one delay and one lastTime.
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
    public class LinearFilterLibrary
    {
        private LinearFilter filter;
        private TimeSpan lastTime;

        [Metadata("flt.library.base.animation.linearfilter", "LinearFilter", "Animation", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float Filter([Time]TimeSpan time, float input, float delay = 1f, [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            // Creating the filter here seeds it with input, and this call returns input
            // unfiltered. Delay and target are pushed on every later call, so changes to either
            // take effect on the next step.
            if (reset || filter == null)
            {
                filter = new LinearFilter(input, delay);
                lastTime = time;
                return input;
            }

            // The step is the time since the previous call, so the filter's progress follows
            // elapsed time rather than the number of calls.
            var deltaTime = time - lastTime;

            filter.FilterTimeInSeconds = delay;
            filter.Target = input;
            filter.Step((float)deltaTime.TotalSeconds);

            lastTime = time;

            return filter.Current;
        }
    }

    [Stateful]
    [ComVisible(false)]
    public class LinearFilterLibrary2
    {
        private LinearFilter filterx;
        private LinearFilter filtery;
        private LinearFilter filterz;

        private TimeSpan lastTime;

        [Metadata("flt.library.base.animation.linearfilter3", "LinearFilter", "Animation", SubCategory = "3d", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public Vector3 Filter([Time]TimeSpan time, Vector3 input, float delay = 1f, [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            // Only filterx is tested; all three filters are created together here, so the others
            // are non-null whenever it is.
            if (reset || filterx == null)
            {
                filterx = new LinearFilter(input.X, delay);
                filtery = new LinearFilter(input.Y, delay);
                filterz = new LinearFilter(input.Z, delay);

                lastTime = time;
                return input;
            }

            var deltaTime = time - lastTime;

            filterx.FilterTimeInSeconds = delay;
            filterx.Target = input.X;
            filterx.Step((float)deltaTime.TotalSeconds);

            filtery.FilterTimeInSeconds = delay;
            filtery.Target = input.Y;
            filtery.Step((float)deltaTime.TotalSeconds);

            filterz.FilterTimeInSeconds = delay;
            filterz.Target = input.Z;
            filterz.Step((float)deltaTime.TotalSeconds);

            lastTime = time;

            return new Vector3(filterx.Current, filtery.Current, filterz.Current);
        }
    }
}
