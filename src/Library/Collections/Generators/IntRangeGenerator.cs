/*
 * Builds consecutive integers stepping from from toward to, upward or downward. to itself is
 * appended when inclusive is set. The size is worked out first, and the stored spread is reused
 * and returned on every call.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class IntRangeGenerator
    {
        [Metadata("flt.library.collections.generators.range", "Range", "Generators", Author = "daldetro", HeaderKey = "", SubCategory = "Value")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<int> Generate(int from, [Default(1)] int to, bool inclusive)
        {
            // The loops below write |to - from| values, plus one when inclusive. Example: from 2,
            // to 5, inclusive gives 4 slots holding 2, 3, 4, 5; from 5, to 2, exclusive gives 5,
            // 4, 3.
            var slicecount = MathUtils.AbsDiff(to, from);
            if (inclusive)
            {
                ++slicecount;
            }
            data.SliceCount = slicecount;

            var index = 0;
            if (from < to)
            {
                for (int i = from; i < to; i++)
                {
                    data[index++] = i;
                }
                if (inclusive)
                {
                    data[index++] = to;
                }
            }
            else
            {
                // Equal endpoints take this branch: the loop adds nothing, so the result is only
                // to when inclusive and empty otherwise.
                for (int i = from; i > to; i--)
                {
                    data[index++] = i;
                }
                if (inclusive)
                {
                    data[index++] = to;
                }
            }
            return data;
        }

        private Spread<int> data = new Spread<int>();
    }
}
