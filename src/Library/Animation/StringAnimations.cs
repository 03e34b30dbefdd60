/*
 * Outputs whichever of two strings changed most recently, comparing each input with its value on
 * the previous call.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class StringAnimations
    {
        string oldFirst, oldSecond, current;

        [Metadata("flt.library.base.animation.string.ltp", "LTP", "Animation", SubCategory = "String", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public string LTP(string input1, string input2)
        {
            if(input1 != oldFirst)
            {
                current = input1;
            }

            // input2 is checked last, so if both inputs change on the same call, input2 wins. All
            // three fields start null, so on the first call any non-null input counts as a change.
            if (input2 != oldSecond)
            {
                current = input2;
            }

            oldFirst = input1;
            oldSecond = input2;

            return current;
        }
    }
}
