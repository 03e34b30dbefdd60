/*
 * Detects a user-defined explicit conversion operator by reflection and wraps a delegate for it in
 * a converter flagged with a possible data-loss warning. CanConvert looks on the source type first
 * and then on the target type, because C# allows the operator to be declared on either.
 */
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class ExplicitReflectionConverterFactory : ITypeConverterFactory
    {
        private const string ExplicitMessage = "Using Explicit reflection converter, possible loss of data";

        public bool CanConvert(Type from, Type to)
        {
            // Matches a public op_Explicit whose return type is exactly to and whose only
            // parameter is exactly from; base or derived types do not match.
            if (from.GetMethods().Where(m => m.Name == "op_Explicit" && m.ReturnType == to && m.GetParameters().Count() == 1 && m.GetParameters()[0].ParameterType == from).FirstOrDefault() != null) return true;
            return to.GetMethods().Where(m => m.Name == "op_Explicit" && m.ReturnType == to && m.GetParameters().Count() == 1 && m.GetParameters()[0].ParameterType == from).FirstOrDefault() != null;
           
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new UntypedDelegateConverter(PropertyBuilderExtensionMethods.CreateUntypedConverter(from, to), ExplicitMessage, true);
        }
    }
}
