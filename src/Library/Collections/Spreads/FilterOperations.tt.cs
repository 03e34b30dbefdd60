/*
 * Marks each id in the current spread as new when it was absent from the spread given on the
 * previous call. The previous input is kept in lastFrame, so results depend on call order: feeding
 * the same spread twice marks every id false the second time.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Collections.Spreads
{
    [Stateful]
    [ComVisible(false)]
    public class FilterOperations
    {
        private Spread<int> lastFrame = new Spread<int>();


        [Metadata(
            "flt.library.collections.int.newids",
            "NewIds",
            "Generic",
            SubCategory = "",
            Author = "jdoe",
            HeaderKey = "LambdaProcessor"
            )]

        [Operator(false)]
        public void NewIds(Spread<int> input, ref Spread<bool> isNew)
        {
            isNew.SliceCount = input.SliceCount;
            var inputBuffer = input.Buffer;
            var resultBuffer = isNew.Buffer;
            var lastBuffer = lastFrame.Buffer;
            for (int i = 0; i < input.SliceCount; i++)
            {
                // Only the first lastFrame.SliceCount entries are searched, because the buffer can
                // be longer than its live slices. Example: previous [3,5] and input [5,7,7] give
                // [false,true,true]. Repeats inside one input are each checked only against the
                // previous frame.
                resultBuffer[i] = Array.IndexOf(lastBuffer, inputBuffer[i], 0, lastFrame.SliceCount) == -1;
            }

            // This runs after the loop, so each call compares against the previous frame and not
            // against itself.
            lastFrame.AssignFrom(input);
        }
    }
}
