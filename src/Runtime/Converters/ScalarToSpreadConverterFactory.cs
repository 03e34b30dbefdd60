/*
 * Turns a single value of type T into a Spread<T> when the target is exactly Spread<T>, building
 * the closed generic converter type through reflection.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class ScalarToSpreadConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            //Transform T to Spread<T>
            var spread = typeof(Spread<>).MakeGenericType(from);
            return to == spread;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            Type converterType = typeof(ScalarToSpreadConverter<>).MakeGenericType(from);
            return Activator.CreateInstance(converterType) as ITypeConverter;
        }

        #region inner converter
        private class ScalarToSpreadConverter<T> : ITypeConverter
        {
            /// <summary>
            /// Each converter owns a single Spread&lt;T&gt;. Every Convert call runs SetScalar on
            /// it and returns that same instance, so all calls hand back one shared object.
            /// </summary>
            private Spread<T> array = new Spread<T>();

            public object Convert(object from)
            {
                array.SetScalar((T)from);
                return array;
            }

            public bool Warning => false;

            public string WarnMessage => "Converting from scalar to spread";
        }
        #endregion
    }
}
