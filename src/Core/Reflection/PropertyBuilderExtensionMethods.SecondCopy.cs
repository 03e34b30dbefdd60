/*
 * Compiles a setter bound to one object: the lambda assigns its argument to the named property on
 * the captured instance, so later calls skip reflection lookups.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace SeldaVik.Core.Reflection
{
    internal static class PropertyBuilderExtensionMethods
    {
        public static Action<TProperty> BuildSetter<TProperty>(this PropertyInfo propertyInfo, object instance)
        {
            var serviceConstant = Expression.Constant(instance);
            var valueParameter = Expression.Parameter(typeof(TProperty), "A");
            var propertyAssign = Expression.Assign(Expression.Property(serviceConstant, propertyInfo.Name), valueParameter);
            return Expression.Lambda<Action<TProperty>>(propertyAssign, valueParameter).Compile();
        }
    }
}
