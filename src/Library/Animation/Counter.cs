/*
 * Keeps a float counter across calls that steps up or down by a fixed increment on bang inputs, in
 * three forms: unbounded, clamped to a range, and wrapped around a range. All three methods read
 * and write the same first flag and currentValue. On one instance, whichever method runs first
 * does the initialization, and the others continue from that value. Each call applies reset or
 * first-call initialization, then up, then down, then any bounding.
 */
using System.Runtime.InteropServices;

using SeldaVik.Core;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class Counter
    {
        #region UnLimited counter
        private bool first = true;
        private float currentValue = 0;

        [Metadata("flt.library.base.animation.counterunlimited", "Counter", "Animation", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float CounterUnlimited(
            [BoolBehaviour(BoolBehaviour.Bang)]bool up,
            [BoolBehaviour(BoolBehaviour.Bang)]bool down,
            float increment = 1,
            float defaultValue = 0,
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false
        )
        {
            // The first call and any reset frame return defaultValue without applying up or down,
            // even if those are set on the same frame.
            if (first | reset)
            {
                first = false;
                currentValue = defaultValue;
                return defaultValue;
            }

            if (up)
            {
                currentValue += increment;
            }

            // Up and down are checked separately, so when both fire on one frame they cancel: 5
            // with increment 1 goes to 6 and back to 5.
            if (down)
            {
                currentValue -= increment;
            }

            return currentValue;
        }
        #endregion

        #region Clamped counter
        [Metadata("flt.library.base.animation.counterclamp", "Counter", "Animation", SubCategory = "Clamped", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float CounterClamp(
            [BoolBehaviour(BoolBehaviour.Bang)]bool up,
            [BoolBehaviour(BoolBehaviour.Bang)]bool down,
            float minimum = 0,
            float maximum = 100,
            float increment = 1,
            float defaultValue = 0,
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            if (first | reset)
            {
                first = false;
                currentValue = defaultValue;
                return defaultValue;
            }

            if (up)
            {
                currentValue += increment;
            }

            if (down)
            {
                currentValue -= increment;
            }

			// The clamp is written back into the stored value, so it cannot drift past a bound. At
			// 100 with maximum 100 and increment 1, further ups keep it at 100, and the first down
			// gives 99.
			currentValue = SharpDX.MathUtil.Clamp(currentValue, minimum, maximum);

            return currentValue;
        }
        #endregion

        #region Wrapped counter
        [Metadata("flt.library.base.animation.counterwrap", "Counter", "Animation", SubCategory = "Wrapped", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public float CounterWrap(
            [BoolBehaviour(BoolBehaviour.Bang)]bool up,
            [BoolBehaviour(BoolBehaviour.Bang)]bool down,
            float minimum = 0,
            float maximum = 100,
            float increment = 1,
            float defaultValue = 0,
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset = false)
        {
            if (first | reset)
            {
                first = false;
                currentValue = defaultValue;

                return defaultValue;
            }

            if (up)
            {
                currentValue += increment;
            }

            if (down)
            {
                currentValue -= increment;
            }

            // The wrapped result replaces currentValue, so the next step starts from the wrapped
            // value rather than the raw sum.
            currentValue = Core.Maths.ValueMap.MapWrap(currentValue, minimum, maximum, minimum, maximum);

            return currentValue;
        }
        #endregion
    }
}
