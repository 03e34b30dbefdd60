/*
 * Samples a keyframed float curve at a time, blending in a straight line between neighbouring
 * keys. Outside the key range it holds the first or last value.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Animation
{
    public class LinearAnimationCurve
    {
        private AnimationSteps<float> steps;
        private int maxStepLinear;

        public LinearAnimationCurve(AnimationSteps<float> steps, int maxStepLinear = 10)
        {
            if (steps == null)
            {
                throw new ArgumentNullException("steps");
            }

            this.steps = steps;
            this.maxStepLinear = maxStepLinear;
        }

        public float GetValue(float time)
        {
            if (steps.Count == 1)
            {
                return steps.ElementAt(0);
            }
            if (time <= steps.TimeAt(0))
            {
                return steps.ElementAt(0);
            }
            if (time >= steps.TimeAt(steps.Count - 1))
            {
                return steps.ElementAt(steps.Count - 1);
            }

            int index;
            // maxStepLinear (default 10) chooses the lookup: FindIndex when there are more keys
            // than that, FindIndexLinear otherwise.
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);
            else
                index = steps.FindIndexLinear(time);

            float step = steps.TimeAt(index);
            float next = steps.TimeAt(index + 1);
            float to = steps.ElementAt(index + 1);
            float from = steps.ElementAt(index);

            float value = (time - step) / (next - step);
            // For example, with value 0 at time 0 and value 10 at time 4, time 1 gives fraction
            // 0.25, and Lerp returns 2.5.
            return MathUtil.Lerp(from, to, value);
        }
    }
}
