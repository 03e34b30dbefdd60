/*
 * Converts a Spread<int> into a Spread<float> by widening each slice. CanConvert accepts only that
 * exact pair. CreateConverter ignores its arguments and returns a new converter, whose output
 * spread is reused on every call. Values beyond 2^24 in magnitude may round, because float keeps
 * 24 significant bits; for example, 16777217 becomes 16777216.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadIntToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadIntToFloatConverter : ITypeConverter
        {
            /// <summary>
            /// Shared across calls, so each returned spread is overwritten by the next Convert.
            /// </summary>
            Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spread = (Spread<int>)from;
                outputSpread.SliceCount = spread.SliceCount;
                int[] ipt = spread.Buffer;
                float[] opt = outputSpread.Buffer;
                // The loop bound is the output count, which was just set equal to the input count.
                for (int i = 0; i < outputSpread.SliceCount; i++)
                    opt[i] = ipt[i];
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
        /// No type check is made here; it relies on CanConvert having accepted the pair first.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new SpreadIntToFloatConverter();
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<int>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }
    }
}
