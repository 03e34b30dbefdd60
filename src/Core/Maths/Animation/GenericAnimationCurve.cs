/*
 * Samples a keyframed curve of any struct type at a time. Times outside the key range return the
 * first or last value. Inside the range, the two keys around the time are blended by an
 * interpolator the caller supplies. The interpolator receives the fraction of the way through the
 * segment, then the earlier key value, then the later one.
 */
using System;

namespace SeldaVik.Core.Maths.Animation
{
    public class GenericAnimationCurve<T> where T : struct
    {
        private AnimationSteps<T> steps;
        private int maxStepLinear;
        private Func<float, T, T, T> interpolator;

        public GenericAnimationCurve(AnimationSteps<T> steps, Func<float, T, T, T> interpolator, int maxStepLinear = 10)
        {
            if (steps == null)
            {
                throw new ArgumentNullException("steps");
            }
            if (interpolator == null)
            {
                throw new ArgumentNullException("interpolator");
            }

            this.steps = steps;
            this.maxStepLinear = maxStepLinear;
            this.interpolator = interpolator;
        }

        public T GetValue(float time)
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
            // Above maxStepLinear keys the lookup uses FindIndex, otherwise FindIndexLinear. Index
            // and index + 1 are then read as the keys on either side of time.
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);
            else
                index = steps.FindIndexLinear(time);

            float step = steps.TimeAt(index);
            float next = steps.TimeAt(index + 1);
            T to = steps.ElementAt(index + 1);
            T from = steps.ElementAt(index);


            // For example, time 2 between keys at 1 and 5 gives 0.25.
            float value = (time - step) / (next - step);
            return interpolator(value, from, to);
        }
    }
}
