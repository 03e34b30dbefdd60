/*
 * Lists every unordered pair of indices below count as two parallel int spreads, from holding the
 * lower index and to the higher one. The pair total is computed first so both spreads can be
 * sized, then a nested loop fills them in order. The same two spread fields are handed out on each
 * call.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class ConnectAllGenerators
    {
        [Metadata("flt.library.collections.generators.connectallindices", "ConnectIndices", "Generators", Author="daldetro", HeaderKey="")]
        [Operator(false)]
        [IfAnyChanged]
        public void Indices([Default(2)] int count, out Spread<int> from, out Spread<int> to)
        {
            // total ends as count*(count-1)/2: count 4 gives 1+2+3 = 6, and count 0 or 1 gives 0,
            // leaving both outputs empty.
            var total = 0;
            for (int i = 1; i < count; i++)
            {
                total += i;
            }

            indicesFrom.SliceCount = total;
            indicesTo.SliceCount = total;
            var resultFrom = indicesFrom.Buffer;
            var resultTo = indicesTo.Buffer;

            var index = 0;
            // For count 4 the pairs come out as (0,1),(0,2),(0,3),(1,2),(1,3),(2,3), so index
            // reaches exactly total.
            for (int fromIndex = 0; fromIndex < count; fromIndex++)
            {
                for (int toIndex = fromIndex + 1; toIndex < count; toIndex++)
                {
                    resultFrom[index] = fromIndex;
                    resultTo[index] = toIndex;
                    index++;
                }
            }

            from = indicesFrom;
            to = indicesTo;
        }

        private Spread<int> indicesFrom = new Spread<int>();
        private Spread<int> indicesTo = new Spread<int>();
    }
}
