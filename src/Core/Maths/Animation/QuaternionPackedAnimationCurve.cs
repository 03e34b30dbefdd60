/*
 * Samples keyframed rotations at a time. Outside the key range it holds the first or last key.
 * Inside the range it spherically interpolates between the two keys around the time. Setting the
 * public NoInterpolation field makes the curve step instead, so each key's rotation holds until
 * the next key.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Animation
{
    public class QuaternionPackedAnimationCurve
    {
        AnimationSteps<Quaternion> steps;
        private int maxStepLinear;
        public bool NoInterpolation;

        public QuaternionPackedAnimationCurve(AnimationSteps<Quaternion> steps, int maxStepLinear = 10)
        {
            if (steps == null)
            {
                throw new ArgumentNullException("steps");
            }

            this.steps = steps;
            this.maxStepLinear = maxStepLinear;
        }

        public Quaternion GetValue(float time)
        {
            if (steps.Count == 1)
            {
                // A single key is returned for any time, before any time comparison is made.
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
            Quaternion to = steps.ElementAt(index + 1);
            Quaternion from = steps.ElementAt(index);

            float value = (time - step) / (next - step);

            if (NoInterpolation)
            {
                return from;
            }

            // Slerp moves along the arc between the two rotations, so fraction 0.5 gives the
            // rotation halfway along that arc.
            return Quaternion.Slerp(from, to, value);
        }
    }
}
