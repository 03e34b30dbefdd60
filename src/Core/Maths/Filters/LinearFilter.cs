/*
 * Moves a float linearly from where it was toward a target over a fixed time, driven by the caller
 * adding elapsed time through Step. Changing the target or the duration snapshots the current
 * value as the new origin and restarts the clock. A retarget mid-move therefore continues from the
 * present value instead of jumping.
 */
using System.Runtime.InteropServices;

using SharpDX;

namespace SeldaVik.Core.Maths.Filters {
    [ComVisible(false)]
    public sealed class LinearFilter {
        private float origin;
        private float target;
        private float elapsed;
        private float filterTimeSeconds;

        public LinearFilter(float current, float filterTimeInSeconds)
        {
            origin = current;
            target = current;
            filterTimeSeconds = filterTimeInSeconds;
        }
        public float Target
        {
            get
            {
                return target;
            }
            set
            {
                if (target != value)
                {
                    // Current must be read before elapsed and target change, since it depends on
                    // both.
                    origin = Current;
                    elapsed = 0;
                    target = value;
                }
            }
        }
        public float Current
        {
            get
            {
                if (filterTimeSeconds == 0)
                {
                    return target;
                }
                else
                {
                    // Example: origin 0, target 10, duration 2 and elapsed 0.5 give s 0.25 and a
                    // value of 2.5; the clamp holds the value at target once elapsed passes the
                    // duration.
                    float s = elapsed / filterTimeSeconds;
                    s = s > 1 ? 1 : s;
                    return MathUtil.Lerp(origin, target, s);
                }
            }
        }
        public float FilterTimeInSeconds
        {
            get
            {
                return filterTimeSeconds;
            }
            set
            {
                if (filterTimeSeconds != value)
                {
                    origin = Current;
                    elapsed = 0;
                    filterTimeSeconds = value;
                    // Negative durations become zero, which makes Current return the target at
                    // once.
                    filterTimeSeconds = filterTimeSeconds < 0 ? 0 : filterTimeSeconds;
                }
            }
        }
        /// <summary>
        /// Elapsed grows without limit; Current clamps the fraction, so large deltas only hold the
        /// value at target.
        /// </summary>
        public void Step(float delta)
        {
            elapsed += delta;
        }
    }
}
