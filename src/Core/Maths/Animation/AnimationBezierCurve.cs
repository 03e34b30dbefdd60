/*
 * Evaluates a keyframed float curve at a given time, using cubic Bezier segments between keys.
 * Times before the first key or after the last return that key's value. Otherwise the pair of keys
 * around the time is found and a segment is built from the two key points and the handles between
 * them. FindIndex is used when there are more than maxStepLinear keys, and FindIndexLinear
 * otherwise.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths.Animation
{
    public class AnimationBezierCurve
    {
        private AnimationSteps<BezierCurveData> steps;
        private int maxStepLinear;

        public AnimationBezierCurve(AnimationSteps<BezierCurveData> steps, int maxStepLinear = 10)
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
                return steps.ElementAt(0).Value;
            }
            if (time <= steps.TimeAt(0))
            {
                return steps.ElementAt(0).Value;
            }
            if (time >= steps.TimeAt(steps.Count - 1))
            {
                return steps.ElementAt(steps.Count - 1).Value;
            }

            int index;
            if (steps.Count > maxStepLinear)
                index = steps.FindIndex(time);
            else
                index = steps.FindIndexLinear(time);

            BezierCurveData from = steps.ElementAt(index);

            // A key flagged NoInterpolation holds its value until the next key, and its handles
            // are ignored.
            if (from.NoInterpolation)
            {
                return from.Value;
            }

            float step = steps.TimeAt(index);
            float next = steps.TimeAt(index + 1);
            BezierCurveData to = steps.ElementAt(index + 1);

            // This is the position within the segment. For example, time 1.5 between keys at 1 and
            // 3 gives 0.25. It is used as the Bezier parameter, and only the Y of the resulting
            // point is returned.
            float value = (time - step) / (next - step);

            Vector2 p0 = new Vector2(step, from.Value);
            Vector2 h0 = new Vector2(from.RightHandle.Time, from.RightHandle.Value);

            Vector2 h3 = new Vector2(to.LeftHandle.Time, to.LeftHandle.Value);
            Vector2 p3 = new Vector2(next, to.Value);

            return MathUtils.EvaluateBezier(value, p0, h0, h3, p3).Y;
        }
    }
}
