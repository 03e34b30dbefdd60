using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Attributes;
using System.ComponentModel;

namespace SeldaVik.Runtime.Reflection
{
    [ComVisible(false)]
    public static class ReflectionUtilities
    {
        #region public

        /// <summary>
        /// Returns the name of the reflected parameter, if no NameAttribute is found, returned name is obtained from the parameter's name by splitting CamelCase name. 
        /// </summary>
        /// <param name="parameterInfo"></param>
        /// <returns></returns>
        public static string ParameterName(this ParameterInfo parameterInfo)
        {
            // A NameAttribute overrides the reflected name entirely; the spaced name is only the
            // fallback.
            NameAttribute nameAttr = parameterInfo.GetCustomAttribute<NameAttribute>();
            if (nameAttr != null) return nameAttr.Name;
            return parameterInfo.Name.SpaceCamelCap();
        }


        /// <summary>
        /// The order of the parameter as read from the OrderAttribute, or the given default order if none is found
        /// </summary>
        /// <param name="parameterInfo"></param>
        /// <param name="defaultOrder"></param>
        /// <returns></returns>
        public static int ParameterOrder(this ParameterInfo parameterInfo, int defaultOrder = 0)
        {
            // Only an OrderAttribute changes the order; otherwise the caller's default is returned
            // unchanged.
            OrderAttribute orderAttr = parameterInfo.GetCustomAttribute<OrderAttribute>();
            if (orderAttr != null) return orderAttr.Order;
            return defaultOrder;
        }

        /// <summary>
        /// The name of the reflected member, if no NameAttribute is found, obtained by splitting its CamelCase name
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        public static string PropertyName(this MemberInfo propertyInfo)
        {
            NameAttribute nameAttr = propertyInfo.GetCustomAttribute<NameAttribute>();
            if (nameAttr != null) return nameAttr.Name;
            return propertyInfo.Name.SpaceCamelCap();
        }

        /// <summary>
        /// Read the Placed parameter default value
        /// </summary>
        /// <param name="parameterInfo"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool TryParameterDefaultValue(this ParameterInfo parameterInfo, out object defaultValue)
        {
            // Passes the declared parameter type; the overload unwraps by-ref types.
            return TryParameterDefaultValue(parameterInfo, parameterInfo.ParameterType, out defaultValue);
        }

        /// <summary>
        /// Read the Placed parameter default value corresponding to the given type
        /// </summary>
        /// <param name="parameterInfo"></param>
        /// <param name="type"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool TryParameterDefaultValue(this ParameterInfo parameterInfo, Type type, out object defaultValue)
        {
            //Unpack ref types
            if (type.IsByRef) type = type.GetElementType();

            // A C# optional value wins over any DefaultAttribute. This returns true even when the
            // declared default is null, as with string s = null.
            if (parameterInfo.HasDefaultValue)
            {
                defaultValue = parameterInfo.DefaultValue;
                return true;
            }

            //get the attribute
            DefaultAttribute attr = parameterInfo.GetCustomAttribute<DefaultAttribute>();

            // Spread is unwrapped only on the attribute path, so a Spread<float> parameter with a
            // DefaultAttribute gets a float default, not a Spread.
            if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
            {
                type = type.GetGenericArguments()[0];
            }

            if (attr != null)
            {
                // The attribute's value must be non-null, because its runtime type is read.
                defaultValue = GetOrTryInstanciateDefault(attr.DefaultValue, type);
                return defaultValue != null;
            }

            defaultValue = null;
            return false;
        }

        public static bool TryGetFriendlyDefault(this Type type, FriendlyDefaultFactory friendlyDefaultFactory, out object defaultValue)
        {
            return friendlyDefaultFactory.TryGetDefault(type, out defaultValue);
        }

        public static bool IsInputRefParameter(this ParameterInfo parameterInfo)
        {
            // Any one of three markers counts: SeldaVik's InAttribute, the interop InAttribute, or
            // ComponentModel's ReadOnlyAttribute.
            return parameterInfo.GetCustomAttribute<SeldaVik.Core.Attributes.InAttribute>() != null || parameterInfo.GetCustomAttribute<System.Runtime.InteropServices.InAttribute>() != null || parameterInfo.GetCustomAttribute<ReadOnlyAttribute>() != null;
        }
        #endregion

        #region private

        /// <summary>
        /// If the defaultValue attribute is not obvious (like int 0), try instanciating it using the parameter type from string.
        /// E.G <c>[Default("3f","260f")</c> for a Vector2 value (returns Vector2(3f,260f))
        /// </summary>
        /// <param name="defaultValue"></param>
        /// <param name="parameterType"></param>
        /// <returns></returns>
        private static object GetOrTryInstanciateDefault(object defaultValue, Type parameterType)
        {
            // The value passes through only on an exact type match. Otherwise the target type
            // needs a public constructor taking the value as its single argument, or Activator
            // throws. A boxed int for a float parameter counts as a mismatch, since no numeric
            // widening happens here.
            if (parameterType != defaultValue.GetType())
                return Activator.CreateInstance(parameterType, defaultValue);
            else
                return defaultValue;
        }
        #endregion
    }
}
