/*
 * Builds converters from a number of seconds, held as float, double or int, into a TimeSpan.
 * CanConvert accepts only those three source types with TimeSpan as the target. CreateConverter
 * first repeats that check, then picks one of three private converters by source type. The
 * converters keep no state.
 */
using System;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class SecondsToTimeSpanConverterFactory : ITypeConverterFactory
    {
        private class FloatSecondsToTimeSpanConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                // The float is widened to double before FromSeconds, so it keeps float precision:
                // 0.1f is passed as a value slightly above 0.1.
                return TimeSpan.FromSeconds(((float)from));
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

        private class DoubleSecondsToTimeSpanConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                return TimeSpan.FromSeconds((double)from);
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get {
                    return "";
                }
            }
        }


        private class IntSecondsToTimeSpanConverter : ITypeConverter
        {
            public object Convert(object from)
            {
                // The boxed value must be exactly an int; unboxing a boxed long or short here
                // throws InvalidCastException.
                return TimeSpan.FromSeconds((int)from);
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get
                {
                    return "";
                }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (to == typeof(TimeSpan))
            {
                // Any other source falls through to false, even with a TimeSpan target, for
                // example long or decimal.
                if (from == typeof(float) || from == typeof(int) || from == typeof(double))
                    return true;
            }
            return false;
        }

        public Core.ITypeConverter CreateConverter(Type from, Type to)
        {
            // Guards direct callers: an unsupported pair throws before any converter is chosen.
            if(!CanConvert(from, to))
            {
                throw new InvalidOperationException("Can't create converter, please can CanConvert before");
            }
            if(from == typeof(float))
            {
                return new FloatSecondsToTimeSpanConverter();
            }
            if(from == typeof(double))
            {
                return new DoubleSecondsToTimeSpanConverter();
            }
            if (from == typeof(int))
            {
                return new IntSecondsToTimeSpanConverter();
            }
            // Reached only if CanConvert and the branches above disagree, since those three
            // branches cover every type it accepts.
            throw new InvalidOperationException("Unknown error, create converter should have failed the test");
        }
    }
}
