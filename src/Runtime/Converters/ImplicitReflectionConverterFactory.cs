/*
 * Finds a user-defined implicit conversion operator by reflection, searching the source type and
 * then the target type. It wraps a delegate from
 * PropertyBuilderExtensionMethods.CreateUntypedConverter in a converter that raises no warning.
 */
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class ImplicitReflectionConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            // The operator must return exactly to and take exactly one parameter of type from.
            if (from.GetMethods().Where(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters().Count() == 1 && m.GetParameters()[0].ParameterType == from).FirstOrDefault() != null) return true;

            return to.GetMethods().Where(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters().Count() == 1 && m.GetParameters()[0].ParameterType == from).FirstOrDefault() != null;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new UntypedDelegateConverter(PropertyBuilderExtensionMethods.CreateUntypedConverter(from, to),"", false);
        }
}
}
