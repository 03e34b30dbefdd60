/*
 * Finds the smallest and largest float obtained by passing each item of a sequence through
 * floatConverter. The sequence is enumerated once, with one converter call per item. An empty
 * sequence returns MinimumValue = float.MaxValue and MaximumValue = float.MinValue.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Maths.Statistics
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public static class FloatArrayDelegateAggregates
    {
        public static Range<float> Bounds<TITem>(IEnumerable<TITem> items, Func<TITem, float> floatConverter)
        {
            var range = new Range<float>();
            range.MaximumValue = float.MinValue;
            range.MinimumValue = float.MaxValue;

            foreach (var item in items)
            {
                var itemFloat = floatConverter(item);
                range.MaximumValue = (range.MaximumValue > itemFloat) ? range.MaximumValue : itemFloat;
                range.MinimumValue = (range.MinimumValue < itemFloat) ? range.MinimumValue : itemFloat;
            }

            return range;
        }
    }
}
