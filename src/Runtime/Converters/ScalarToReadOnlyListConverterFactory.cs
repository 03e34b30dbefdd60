/*
 * Wraps a single value of type T in a one-element collection when the target is List<T>,
 * IReadOnlyList<T> or T[]. CreateConverter picks the list converter for List<T> and the array
 * converter for the other two targets, since T[] implements IReadOnlyList<T>. The closed generic
 * inner type is built through reflection.
 */
using SeldaVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class ScalarToReadOnlyListConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            //Transform T to IReadOnlyList<T>
            //Array type T[]
            return to == typeof(List<>).MakeGenericType(from) || to == typeof(IReadOnlyList<>).MakeGenericType(from) ||  (to.IsArray && to.GetElementType() == from);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            Type converterType = to == typeof(List<>).MakeGenericType(from)
                ? typeof(ScalarToListConverter<>).MakeGenericType(from)
                : typeof(ScalarToArrayConverter<>).MakeGenericType(from);
            return Activator.CreateInstance(converterType) as ITypeConverter;
        }

        #region inner converter
        private class ScalarToArrayConverter<T> : ITypeConverter
        {
            /// <summary>
            /// There is one array per converter instance, so every Convert call overwrites slot 0
            /// and returns this same array, which also changes any earlier result.
            /// </summary>
            private T[] array = new T[1];

            public object Convert(object from)
            {
                array[0] = (T)from;
                return array;
            }

            public bool Warning => false;

            public string WarnMessage => "Converting from scalar to read only list";
        }

        private class ScalarToListConverter<T> : ITypeConverter
        {
            public object Convert(object from)
            {
                return new List<T> { (T)from };
            }

            public bool Warning => false;

            public string WarnMessage => "Converting from scalar to read only list";
        }
        #endregion
    }
}
