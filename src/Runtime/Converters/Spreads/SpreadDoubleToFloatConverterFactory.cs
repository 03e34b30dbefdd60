/*
 * Narrows a Spread of doubles to a Spread of floats slice by slice, for only that pair of types.
 * Each converter reuses one output spread across calls, and CreateConverter does not recheck the
 * types.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadDoubleToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadDoubleToFloatConverter : ITypeConverter
        {
            Spread<float> outputSpread = new Spread<float>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<double>)from;
                // Matching the input count first gives the buffer room for every slot the loop
                // writes.
                outputSpread.SliceCount = inputSpread.SliceCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // Each value rounds to the nearest float, so precision drops (0.1 becomes
                    // 0.100000001...), and magnitudes beyond the float range become infinity.
                    buffTo[i] = (float)buffFrom[i];
                }
                return outputSpread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return "Converting from double to float"; }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<double>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadDoubleToFloatConverter();
        }
    }
}
