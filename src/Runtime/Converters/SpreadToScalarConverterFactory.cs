/*
 * Builds converters that reduce a Spread to its first slice. CanConvert matches only when the
 * source is exactly a Spread of the target type. CreateConverter closes the private generic
 * converter over the target by reflection without rechecking.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class SpreadToScalarConverterFactory : ITypeConverterFactory
    {
        private class SpreadToScalarConverter<T> : ITypeConverter
        {
            public object Convert(object from)
            {
                var spread = (Spread<T>)from;
                if(spread == null || spread.SliceCount == 0)
                {
                    // A null or empty spread yields the default of T, such as 0 for int or null
                    // for a reference type.
                    return default(T);
                }
                return spread[0];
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
                    return "Converting from spread to scalar";
                }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            // For to = float this builds Spread<float>, so a source of Spread<double> fails the
            // equality.
            var spreadType = typeof(Spread<>).MakeGenericType(to);
            return from == spreadType;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return Activator.CreateInstance(typeof(SpreadToScalarConverter<>).MakeGenericType(to)) as ITypeConverter;
        }
    }
}
