/*
 * Smooths a noisy stream with a low-pass filter whose cutoff rises with the signal's speed, so
 * slow input is smoothed hard and fast input lags little. Each Step first smooths the rate-scaled
 * difference from the last output. It turns that speed's magnitude into a cutoff, then smooths the
 * new value with that cutoff. The 2D and 3D classes run one independent filter per axis, all
 * sharing one properties object by reference.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

namespace SeldaVik.Core.Maths.Filters {
    [ComVisible(false)]
    public class OneEuroFilterProperties {
        public OneEuroFilterProperties()
        {
            // Defaults used by the parameterless OneEuroFilter; with these, a smoothed speed of 10
            // gives a cutoff of 1 + 0.7 × 10 = 8.
            this.MinimumCutoff = 1.00f;
            this.SlopeCutoff = 0.7f;
            this.DerivativeCutoff = 1.0f;
        }

        public float MinimumCutoff
        {
            get;
            set;
        }
        public float SlopeCutoff
        {
            get;
            set;
        }
        public float DerivativeCutoff
        {
            get;
            set;
        }
    }

    [ComVisible(false)]
    public class OneEuroFilter {
        /// <summary>
        /// Held by reference, so edits to the properties take effect on the next Step.
        /// </summary>
        private readonly OneEuroFilterProperties properties;
        private readonly LowpassFilter innerFilter;
        private readonly LowpassFilter derivativeFilter;
        private Boolean first = true;

        public OneEuroFilter(OneEuroFilterProperties properties)
        {
            if (properties == null)
                throw new ArgumentNullException("properties");
            this.properties = properties;
            this.innerFilter = new LowpassFilter();
            this.derivativeFilter = new LowpassFilter();
        }
        public OneEuroFilter() : this(new OneEuroFilterProperties())
        {
        }

        /// <summary>
        /// Exponential smoothing: alpha 1 passes the input through and alpha 0 holds the previous
        /// output; the first sample is taken as is.
        /// </summary>
        private class LowpassFilter {
            private Boolean firstTime;
            private Single hatXPrev;

            public LowpassFilter()
            {
                firstTime = true;
            }

            public Single LastValue
            {
                get
                {
                    return hatXPrev;
                }
            }

            public Single Filter(Single x, Single alpha)
            {
                Single hatX = 0;
                if (firstTime)
                {
                    firstTime = false;
                    hatX = x;
                }
                else
                {
                    hatX = (alpha * x) + (1 - alpha) * hatXPrev;
                }
                hatXPrev = hatX;
                return hatX;
            }
        }

        public float CurrentValue
        {
            get
            {
                // Zero until the first Step, since hatXPrev starts at its default.
                return innerFilter.LastValue;
            }
        }

        public void Step(float newValue, float rate)
        {
            // rate acts as samples per second, so the difference times rate is a per-second speed;
            // the first call has no previous output and uses zero.
            Single dvalue = first ? 0 : (newValue - innerFilter.LastValue) * rate;

            if (first)
                first = false;

            var edvalue = this.derivativeFilter.Filter(dvalue, this.Alpha(rate, properties.DerivativeCutoff));
            // Faster motion raises the cutoff and so alpha, letting the output track quick moves
            // with less lag.
            var cutoff = this.properties.MinimumCutoff + this.properties.SlopeCutoff * Math.Abs(edvalue);
            innerFilter.Filter(newValue, this.Alpha(rate, cutoff));
        }


        private Single Alpha(float rate, float cutoff)
        {
            // Example: rate 60 and cutoff 1 give tau ≈ 0.159, te ≈ 0.0167 and alpha ≈ 1 / (1 +
            // 9.55) ≈ 0.095; a higher cutoff raises alpha and follows the input more closely.
            Single tau = 1.0f / (2 * MathUtil.Pi * cutoff);
            Single te = 1.0f / rate;
            return 1.0f / (1.0f + tau / te);
        }
    }


    [ComVisible(false)]
    public class OneEuroFilter2 {
        private readonly OneEuroFilter fx;
        private readonly OneEuroFilter fy;

        /// <summary>
        /// A null properties object throws from the OneEuroFilter constructor.
        /// </summary>
        public OneEuroFilter2(OneEuroFilterProperties properties)
        {
            this.fx = new OneEuroFilter(properties);
            this.fy = new OneEuroFilter(properties);
        }

        public Vector2 CurrentValue
        {
            get
            {
                return new Vector2(fx.CurrentValue, fy.CurrentValue);
            }
        }

        public void Step(Vector2 newValue, Single rate)
        {
            this.fx.Step(newValue.X, rate);
            this.fy.Step(newValue.Y, rate);
        }
    }

    [ComVisible(false)]
    public class OneEuroFilter3 {
        private readonly OneEuroFilter fx;
        private readonly OneEuroFilter fy;
        private readonly OneEuroFilter fz;

        public OneEuroFilter3(OneEuroFilterProperties properties)
        {
            this.fx = new OneEuroFilter(properties);
            this.fy = new OneEuroFilter(properties);
            this.fz = new OneEuroFilter(properties);
        }

        public Vector3 CurrentValue
        {
            get
            {
                return new Vector3(this.fx.CurrentValue, this.fy.CurrentValue, this.fz.CurrentValue);
            }
        }

        public void Step(Vector3 newValue, Single rate)
        {
            this.fx.Step(newValue.X, rate);
            this.fy.Step(newValue.Y, rate);
            this.fz.Step(newValue.Z, rate);
        }
    }
}
