/*
 * Samples keyframed Vector3 values at a time. Outside the key range it holds the first or last
 * key. Inside the range it blends the two keys around the time component by component with Lerp.
 * The public NoInterpolation field switches to stepped output, where each key holds until the next
 * one.
 */
using System;
using SharpDX;
namespace SeldaVik.Core.Maths.Animation
{
    public class Vector3PackedAnimationCurve
    {
        private int maxStepLinear;
        private AnimationSteps<Vector3> steps;
        /// <summary>
        /// This field is read on every GetValue call, so changing it affects the next sample.
        /// </summary>
        public bool NoInterpolation;

        public Vector3PackedAnimationCurve(AnimationSteps<Vector3> steps, int maxStepLinear = 10)
        {
            if (steps == null)
            {
                throw new ArgumentNullException("steps");
            }

            this.steps = steps;
            this.maxStepLinear = maxStepLinear;
        }

        public Vector3 GetValue(float time)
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
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);

            else
                index = steps.FindIndexLinear(time);

            float step = steps.TimeAt(index);
            float next = steps.TimeAt(index + 1);
            Vector3 to = steps.ElementAt(index + 1);
            Vector3 from = steps.ElementAt(index);


            // For example, keys at times 2 and 6 with time 3 give 0.25, so the result lies a
            // quarter of the way from the earlier key to the later one.
            float value = (time - step) / (next - step);

            if (NoInterpolation)
            {
                return from;
            }


            return Vector3.Lerp(from, to, value);
        }
    }
}
