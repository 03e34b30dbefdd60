/*
 * Flattens a Spread of SharpDX Color4 values into a Spread of floats, four per colour in red,
 * green, blue, alpha order. The factory accepts only that pair of types and does not recheck them
 * in CreateConverter. Each converter reuses a single output spread.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadColor4ToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadColor4ToFloatConverter : ITypeConverter
        {
            /// <summary>
            /// The same instance is returned on every call and overwritten by the next one.
            /// </summary>
            Spread<float> outputSpread = new Spread<float>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<Color4>)from;
                // Three colours give twelve floats; colour i lands at indices 4i through 4i+3.
                outputSpread.SliceCount = inputSpread.SliceCount * 4;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                // Loops over the input count, not the output count, because each pass writes four
                // slots.
                for (int i = 0; i < inputSpread.SliceCount; i++)
                {
                    var inPoint = buffFrom[i];
                    buffTo[i*4] = inPoint.Red;
                    buffTo[i*4+1] = inPoint.Green;
                    buffTo[i*4+2] = inPoint.Blue;
                    buffTo[i*4+3] = inPoint.Alpha;
                }
                return outputSpread;
            }

            public bool Warning
            {
                get {
                    return false;
                }
            }

            public string WarnMessage
            {
                get {
                    return "";
                }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<Color4>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadColor4ToFloatConverter();
        }
    }
}
