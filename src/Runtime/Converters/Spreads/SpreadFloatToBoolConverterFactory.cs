/*
 * Turns a Spread of floats into a Spread of bools by thresholding each slice, for only that pair
 * of types. CreateConverter does not recheck them, and each converter reuses one output spread.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadFloatToBoolConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToBoolConverter : ITypeConverter
        {
            /// <summary>
            /// Returned on every call, so earlier results are overwritten.
            /// </summary>
            Spread<bool> outputSpread = new Spread<bool>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<float>)from;
                outputSpread.SliceCount = inputSpread.SliceCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                for (int i = 0; i < inputSpread.SliceCount; i++)
                {
                    // The threshold is 0.5 inclusive: 0.5 gives true and 0.49 gives false, and NaN
                    // gives false because every comparison with it fails.
                    buffTo[i] = buffFrom[i] >= 0.5;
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

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<float>))
            {
                return to == typeof(Spread<bool>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToBoolConverter();
        }
    }
}
