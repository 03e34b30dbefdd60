/*
 * Turns a spread into consecutive pairs: element i goes to outputFrom and element i+1 to outputTo.
 * Both are caller-supplied spreads resized to one less than the input.
 */
using System.ComponentModel.Composition;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Collections.Generators
{
    [FunctionLibrary("ConnectNext")]
    public class ConnectNextGenerators
    {
        [Metadata("flt.library.collections.generic.connectnext", "ConnectNext", "Generic", SubCategory = "", Author = "daldetro", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static void ConnectNext<T>(Spread<T> input, ref Spread<T> outputFrom, ref Spread<T> outputTo)
        {
            var length = input.SliceCount - 1;
            // An input of zero or one element has no pairs, so both outputs are cleared rather
            // than left holding old data.
            if (length <= 0)
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            outputFrom.SliceCount = length;
            outputTo.SliceCount = length;

            // Input a, b, c gives from a, b and to b, c.
            for (int i = 0; i < length; i++)
            {
                outputFrom[i] = input[i];
                outputTo[i] = input[i + 1];
            }
        }
    }
}
