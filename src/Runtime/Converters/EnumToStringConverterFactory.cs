/*
 * Matches any enum source type paired with a string target, and hands back a ToStringConverter
 * with an empty message and no warning.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class EnumToStringConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return from.IsEnum && to == typeof(string);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // The same converter serves every enum type, because from and to are not read here.
            return new ToStringConverter("", false); //There can only be enum to string conversion
        }
    }
}
