/*
 * Converts a Spread<TimeSpan> into a Spread<float> holding each slice's TotalSeconds, narrowed
 * from double to float. For example, 1 minute 30 seconds gives 90 and 250 milliseconds gives 0.25.
 * CanConvert accepts only that exact pair, and each converter reuses its single output spread.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadTimeSpanToFloatConverterFactory : ITypeConverterFactory
    {
        private class Converter : ITypeConverter
        {
            /// <summary>
            /// Shared across calls, so the spread returned by one Convert is overwritten by the
            /// next.
            /// </summary>
            Spread<float> outputSpread = new Spread<float>();

            public object Convert(object from)
            {
                var spread = (Spread<TimeSpan>)from;
                outputSpread.SliceCount = spread.SliceCount;

                TimeSpan[] ipt = spread.Buffer;
                float[] opt = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                    opt[i] = (float)ipt[i].TotalSeconds;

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
        /// Ignores its arguments, so it depends on CanConvert having accepted the pair.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Converter();
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<TimeSpan>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }
    }
}
