/*
 * Widens a Spread of floats to a Spread of doubles slice by slice, for that pair of types only.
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
    public class SpreadFloatToDoubleConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToDoubleConverter : ITypeConverter
        {
            /// <summary>
            /// The same instance is returned from every call and overwritten by the next.
            /// </summary>
            Spread<double> outputSpread = new Spread<double>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<float>)from;
                outputSpread.SliceCount = inputSpread.SliceCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // Implicit float-to-double widening is exact, so each value keeps the float's
                    // digits, e.g. 0.1f becomes 0.10000000149011612.
                    buffTo[i] = buffFrom[i];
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

            if (from == typeof(Spread<float>))
            {
                return to == typeof(Spread<double>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToDoubleConverter();
        }
    }
}
