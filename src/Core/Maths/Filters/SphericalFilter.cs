/*
 * Rotates a quaternion from an origin toward a target by spherical interpolation over a set time,
 * advanced by the caller through Step. As in the linear filter, changing the target or the
 * duration snapshots the current rotation as the new origin and restarts the clock. A retarget
 * therefore continues from the present orientation.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

namespace SeldaVik.Core.Maths.Filters {
    [ComVisible(false)]
    public sealed class SphericalFilter {
        private Quaternion origin;
        private Quaternion target;
        private Single elapsed;
        private Single filterTimeSeconds;

        public SphericalFilter(Quaternion current, Single filterTimeInSeconds)
        {
            origin = current;
            target = current;
            filterTimeSeconds = filterTimeInSeconds;
        }
        public Quaternion Target
        {
            get
            {
                return target;
            }
            set
            {
                if (target != value)
                {
                    // Current must be read before elapsed is reset, or the snapshot would use the
                    // old fraction.
                    origin = Current;
                    elapsed = 0;
                    target = value;
                }
            }
        }
        public Quaternion Current
        {
            get
            {
                if (filterTimeSeconds == 0)
                {
                    return target;
                }
                else
                {
                    // The fraction is clamped at 1, so after the duration Current stays at target
                    // however far elapsed grows.
                    float s = elapsed / filterTimeSeconds;
                    s = s > 1 ? 1 : s;
                    return Quaternion.Slerp(origin, target, s);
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
                    // Negative durations are clamped to zero, making Current return the target
                    // directly.
                    filterTimeSeconds = filterTimeSeconds < 0 ? 0 : filterTimeSeconds;
                }
            }
        }
        public void Step(float delta)
        {
            elapsed += delta;
        }
    }
}
