/*
 * Builds converters from a TimeSpan into its total seconds as float or double. CanConvert accepts
 * only TimeSpan as the source, with one of those two targets. CreateConverter repeats that check,
 * then selects one of two stateless private converters by target type.
 */
using System;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class TimeSpanToSecondsConverterFactory : ITypeConverterFactory
    {
        private class TimeSpanToSecondsFloatConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                var timeSpan = (TimeSpan)from;
                // Narrowing to float loses precision for long spans or fine fractions, though 90
                // seconds converts exactly to 90.
                return (float)timeSpan.TotalSeconds;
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

        private class TimeSpanToSecondsDoubleConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                var timeSpan = (TimeSpan)from;
                // TotalSeconds includes the fraction, so 1500 milliseconds gives 1.5.
                return timeSpan.TotalSeconds;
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
            if (from == typeof(TimeSpan))
            {
                if (to == typeof(float) || to == typeof(double))
                    return true;
            }
            return false;
        }

        public Core.ITypeConverter CreateConverter(Type from, Type to)
        {
            if (!CanConvert(from, to))
            {
                // Stops direct callers with an unsupported pair before any converter is chosen.
                throw new InvalidOperationException("Can't create converter, please can CanConvert before");
            }
            if (to == typeof(float))
            {
                return new TimeSpanToSecondsFloatConverter();
            }
            if (to == typeof(double))
            {
                return new TimeSpanToSecondsDoubleConverter();
            }
            // Reached only if the branches above disagree with CanConvert, which admits just float
            // and double.
            throw new InvalidOperationException("Unknown error, create converter should have failed the test");
        }
    }
}
