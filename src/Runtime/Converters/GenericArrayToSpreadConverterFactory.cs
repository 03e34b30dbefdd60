/*
 * Produces converters that turn an array into a Spread of the same element type. CanConvert admits
 * only targets built from Spread<> whose type argument equals the array's element type.
 * CreateConverter repeats that check, then builds a private Converter closed over that type by
 * reflection. Each converter holds one Spread and refills it on every call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class GenericArrayToSpreadConverterFactory : ITypeConverterFactory
    {

        /// <summary>
        /// Example: int[] to Spread&lt;int&gt; passes every check, while int[] to
        /// Spread&lt;float&gt; fails only the final element-type comparison.
        /// </summary>
        public bool CanConvert(Type from, Type to)
        {
            if(!from.IsArray)
            {
                return false;
            }
            if(!to.IsGenericType)
            {
                return false;
            }
            if(to.GetGenericTypeDefinition() != typeof(Spread<>))
            {
                return false;
            }
            return from.GetElementType() == to.GetGenericArguments()[0];
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            if(!CanConvert(from, to))
            {
                throw new InvalidOperationException("Cannot create converter, CanConvert has not been called to verify that this converter is valid");
            }
            return Activator.CreateInstance(typeof(Converter<>).MakeGenericType(to.GenericTypeArguments[0])) as ITypeConverter;
        }

        #region nodebuilding
        private class Converter<T> : ITypeConverter
        {
            /// <summary>
            /// Shared across calls, so every Convert returns this same instance and overwrites the
            /// previous result.
            /// </summary>
            private Spread<T> spread = new Spread<T>();
                
            public object Convert(object from)
            {
                var arr = (T[])from;
                if (from != null)
                {
                    spread.Set(arr, arr.Length);
                }
                else
                {
                    // Null input empties the spread instead of returning null.
                    spread.SliceCount = 0;
                }                return spread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return "Array to scalar"; }
            }
        }
        #endregion nodebuilding
    }
}
