/*
 * Says whether a source type can be converted to a target type, and builds that converter.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ITypeConverterFactory
    {
        bool CanConvert(Type sourceType, Type targetType);

        ITypeConverter CreateConverter(Type sourceType, Type targetType);
    }
}
