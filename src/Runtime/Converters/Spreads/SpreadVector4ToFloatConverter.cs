/*
 * Flattens a Spread<Vector4> into a Spread<float> with four floats per vector, in X, Y, Z, W
 * order, so the output count is four times the input count. CanConvert accepts only that exact
 * pair. Each converter returns the same output spread on every call.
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
    public class SpreadVector4ToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadVector4ToFloatConverter : ITypeConverter
        {
            Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spread = (Spread<Vector4>)from;
                // The output count is quadrupled before the buffer is fetched, so opt is read for
                // room for all four components of every input slice.
                outputSpread.SliceCount = spread.SliceCount * 4;
                Vector4[] ipt = spread.Buffer;
                float[] opt = outputSpread.Buffer;
                // Loops over the input count, not the output count, because each pass writes four
                // output slices.
                for (int i = 0; i < spread.SliceCount; i++)
                {
                    // Slice i goes to 4i through 4i+3. For example, the third vector (i = 2) fills
                    // indices 8 to 11, and three vectors give twelve floats.
                    var index = i * 4;
                    var v = ipt[i];
                    opt[index] = v.X;
                    opt[index + 1] = v.Y;
                    opt[index + 2] = v.Z;
                    opt[index + 3] = v.W;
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
            return new SpreadVector4ToFloatConverter();
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<Vector4>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }
    }
}
