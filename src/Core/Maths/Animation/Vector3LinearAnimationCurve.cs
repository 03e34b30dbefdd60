/*
 * Samples a Vector3 at a time by evaluating three separate float curves, one per axis. Each axis
 * can therefore have its own key times and count.
 */
using SharpDX;

namespace SeldaVik.Core.Maths.Animation
{
    public class Vector3LinearAnimationCurve
    {
        private LinearAnimationCurve x;
        private LinearAnimationCurve y;
        private LinearAnimationCurve z;

        public Vector3LinearAnimationCurve(LinearAnimationCurve x, LinearAnimationCurve y, LinearAnimationCurve z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 GetValue(float time)
        {
            return new Vector3(x.GetValue(time), y.GetValue(time), z.GetValue(time));
        }
    }
}
