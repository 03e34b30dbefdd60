/*
 * Flattens a Spread<Vector2> into a Spread<float> with two floats per vector, in X then Y order,
 * so the output count is twice the input count. CanConvert accepts only that exact pair. Each
 * converter returns the same output spread on every call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadVector2ToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadVector2ToFloatConverter : ITypeConverter
        {
            Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spread = (Spread<Vector2>)from;
                // The output count is doubled before the buffer is fetched, so opt is read for
                // room for both components of every input slice.
                outputSpread.SliceCount = spread.SliceCount * 2;
                Vector2[] ipt = spread.Buffer;
                float[] opt = outputSpread.Buffer;
                // Loops over the input count, not the output count, because each pass writes two
                // output slices.
                for (int i = 0; i < spread.SliceCount; i++)
                {
                    // Slice i goes to 2i and 2i+1. For example, three vectors give six floats, and
                    // the third vector's X and Y land at indices 4 and 5.
                    var index = i * 2;
                    var v = ipt[i];
                    opt[index] = v.X;
                    opt[index + 1] = v.Y;
                }
                return outputSpread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return ""; }
            }
        }

        /// <summary>
        /// Ignores its type arguments; CanConvert must accept the pair first.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadVector2ToFloatConverter();
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<Vector2>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }
    }
}
