/*
 * Truncates a Spread of floats into a Spread of ints, for that pair of types only, and flags the
 * conversion through Warning. Each converter reuses one output spread. A null input produces a
 * one-slice spread holding 0 rather than an empty one.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadFloatToIntConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToIntConverter : ITypeConverter
        {
            Spread<int> outputSpread = new Spread<int>();
            public object Convert(object from)
            {
                if (from == null)
                {
                    outputSpread.SliceCount = 1;
                    outputSpread[0] = 0;
                    return outputSpread;
                }
                var inputSpread = (Spread<float>)from;
                outputSpread.SliceCount = inputSpread.SliceCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // The cast truncates toward zero, so 2.7 gives 2 and -2.7 gives -2;
                    // out-of-range or NaN values give an unspecified result in unchecked code.
                    buffTo[i] = (int)buffFrom[i];
                }
                return outputSpread;
            }

            public bool Warning
            {
                // Always true, so callers that inspect Warning see this conversion as lossy.
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Converting from int to float, possible loss of data"; }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<float>))
            {
                return to == typeof(Spread<int>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToIntConverter();
        }
    }
}
