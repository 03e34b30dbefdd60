/*
 * Builds converters that wrap a value type in its nullable form, such as int to int?. CanConvert
 * accepts only a target equal to Nullable of the source type. CreateConverter closes the private
 * generic converter over the source by reflection without rechecking. The converters keep no
 * state.
 */
using SeldaVik.Core;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class StructToNullableConverterFactory : ITypeConverterFactory
    {
        private class StructToNullableConverter<T> : ITypeConverter where T : struct
        {
            public object Convert(object from)
            {
                // Unboxing into T? accepts a boxed T or null, so a null input comes back as null.
                return (T?)from;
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
                    return "Converting from scalar to optional";
                }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from.IsValueType)
            {
                if (to.IsGenericType)
                {
                    if (to.GetGenericArguments()[0].IsValueType)
                    {
                        // Example: from int to Nullable<int> passes, while from int to
                        // Nullable<long> fails here.
                        if (to == typeof(Nullable<>).MakeGenericType(from))
                        {
                            return to.GetGenericArguments()[0] == from;
                        }
                    }
                }
            }
            return false;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return Activator.CreateInstance(typeof(StructToNullableConverter<>).MakeGenericType(from)) as ITypeConverter;
        }
    }
}
