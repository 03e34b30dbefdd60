/*
 * Smooths a quaternion toward its input over time with a SphericalFilter, stepping by the seconds
 * since the previous call.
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
    public class SphericalFilterLibrary
    {
        SphericalFilter filter;

        private TimeSpan lastTime;

        [Metadata("flt.library.base.animation.sphericalfilter", "SlerpFilter", "Animation", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public Quaternion Filter([Time]TimeSpan time, Quaternion input, float delay = 1f, [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            // The first call and reset build a new filter seeded with input and return input
            // unchanged.
            if (reset || filter == null)
            {
                filter = new SphericalFilter(input, delay);
                lastTime = time;
                return input;
            }

            var deltaTime = time - lastTime;
            // Delay and target are refreshed on every call, so edits take effect on the next step.
            filter.FilterTimeInSeconds = delay;
            filter.Target = input;
            filter.Step((float)deltaTime.TotalSeconds);

            lastTime = time;
            return filter.Current;
        }
    }
}
