/*
 * Flattens a Spread<Vector3> into a Spread<float> with three floats per vector, in X, Y, Z order,
 * so the output count is three times the input count. CanConvert accepts only that exact pair.
 * Each converter returns the same output spread on every call.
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
    public class SpreadVector3ToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadVector3ToFloatConverter : ITypeConverter
        {
            Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spread = (Spread<Vector3>)from;
                // The output count is tripled before the buffer is fetched, so opt is read for
                // room for all three components of every input slice.
                outputSpread.SliceCount = spread.SliceCount * 3;
                Vector3[] ipt = spread.Buffer;
                float[] opt = outputSpread.Buffer;
                // Loops over the input count, not the output count, because each pass writes three
                // output slices.
                for (int i = 0; i < spread.SliceCount; i++)
                {
                    // Slice i goes to 3i through 3i+2. For example, the third vector (i = 2) fills
                    // indices 6, 7 and 8, and two vectors give six floats.
                    var index = i * 3;
                    var v = ipt[i];
                    opt[index] = v.X;
                    opt[index + 1] = v.Y;
                    opt[index + 2] = v.Z;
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
            return new SpreadVector3ToFloatConverter();
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<Vector3>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }
    }
}
