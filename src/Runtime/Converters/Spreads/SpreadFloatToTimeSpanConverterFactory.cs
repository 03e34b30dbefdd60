/*
 * Maps each float in a Spread to a TimeSpan of that many seconds, for only Spread<float> to
 * Spread<TimeSpan>. CreateConverter does not recheck the types, and each converter reuses one
 * output spread.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadFloatToTimeSpanConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToTimespanConverter : ITypeConverter
        {
            /// <summary>
            /// Returned on every call and overwritten by the next conversion.
            /// </summary>
            Spread<TimeSpan> outputSpread = new Spread<TimeSpan>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<float>)from;
                outputSpread.SliceCount = inputSpread.SliceCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                {
                    // The float widens to double for FromSeconds: 1.5 gives one and a half
                    // seconds, and -2 gives a negative span.
                    buffTo[i] = TimeSpan.FromSeconds(buffFrom[i]);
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
                return to == typeof(Spread<TimeSpan>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToTimespanConverter();
        }
    }
}
