/*
 * Tracks the smallest and largest of the floats pushed so far by comparing each pushed value with
 * the stored extremes.
 */
namespace SeldaVik.Core.Maths.Statistics
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class RunningMinMax
    {
        private float minimumValue;
        private float maximumValue;

        public RunningMinMax(float initial)
        {
            minimumValue = initial;
            maximumValue = initial;
        }

        public RunningMinMax()
        {
            // The inverted start lets the first Push set both extremes, so before any Push
            // MinimumValue exceeds MaximumValue. The float constructor instead counts initial as a
            // value already seen.
            minimumValue = float.MaxValue;
            maximumValue = float.MinValue;
        }

        public void Push(float value)
        {
            minimumValue = (value < minimumValue) ? value : minimumValue;
            maximumValue = (value > maximumValue) ? value : maximumValue;
        }

        public float MinimumValue
        {
            get
            {
                return minimumValue;
            }
        }

        public float MaximumValue
        {
            get
            {
                return maximumValue;
            }
        }
    }
}
