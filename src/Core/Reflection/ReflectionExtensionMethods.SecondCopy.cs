/*
 * Reflection helpers that pick public instance members by attribute and accessor, and build Func
 * or Action delegate types that match a method's signature. The member filters are lazy iterators,
 * so the attribute checks run again on every enumeration. Property filters pair a data source
 * attribute with a getter and a data sink attribute with a setter. The field filter accepts only
 * readonly fields that carry the readonly data source attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Core.Reflection
{
    public static class ReflectionExtensionMethods
    {
        public static IEnumerable<FieldInfo> GetPublicInstanceReadonlyDataSourceField(this Type type)
        {
            foreach (var memberInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (Attribute.GetCustomAttribute(memberInfo, typeof(ReadonlyDataSourceAttribute)) != null && memberInfo.IsInitOnly)
                    yield return memberInfo;
        }

        /// <summary>
        /// Callers must pass a field or a property. For any other kind of member, both casts give
        /// null, and reading PropertyType then throws.
        /// </summary>
        public static Type PropertyOrFieldType(this MemberInfo memberInfo)
        {
            var fieldInfo = memberInfo as FieldInfo;
            if (fieldInfo != null)
                return fieldInfo.FieldType;
            var propInfo = memberInfo as PropertyInfo;
            return propInfo.PropertyType;
        }

        public static IEnumerable<PropertyInfo> GetPublicInstanceDataSourceProperties(this Type type)
        {
            foreach (var memberInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                if (Attribute.GetCustomAttribute(memberInfo, typeof(DataSourceAttribute)) != null && memberInfo.GetMethod != null)
                    yield return memberInfo;
        }

        public static IEnumerable<PropertyInfo> GetPublicInstanceDataSinkProperties(this Type type)
        {
            foreach (var memberInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                if (Attribute.GetCustomAttribute(memberInfo, typeof(DataSinkAttribute)) != null && memberInfo.SetMethod != null)
                    yield return memberInfo;
        }

        /// <summary>
        /// A property is yielded once when either condition holds, so one marked both as source and
        /// as sink appears a single time.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPublicInstanceDataSinkAndSourceProperties(this Type type)
        {
            foreach (var memberInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                if ((Attribute.GetCustomAttribute(memberInfo, typeof(DataSourceAttribute)) != null && memberInfo.GetMethod != null) 
                    || (Attribute.GetCustomAttribute(memberInfo, typeof(DataSinkAttribute)) != null && memberInfo.SetMethod != null))
                    yield return memberInfo;
        }




        /// <summary>
        /// SetMethod includes non-public accessors, so a property with a private setter is still
        /// yielded. Indexers are included too, because only the presence of an accessor is checked.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPublicInstancePropertiesWithSetter(this Type type)
        {
            foreach (var memberInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                if (memberInfo.SetMethod != null)
                    yield return memberInfo;
        }

        public static IEnumerable<PropertyInfo> GetPublicInstancePropertiesWithGetter(this Type type)
        {
            foreach (var memberInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                if (memberInfo.GetMethod != null)
                    yield return memberInfo;
        }


        /// <summary>
        /// Only public constructors are searched, so a type whose only parameterless constructor is
        /// private or internal gives false.
        /// </summary>
        public static bool HasParameterlessConstructor(this Type type)
        {
            foreach (var constructorInfo in type.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
                if (constructorInfo.GetParameters().Length == 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Places the parameter types in order and puts the return type in the last slot, matching
        /// Func's generic shape. For example, int M(string s, bool b) gives Func&lt;string, bool,
        /// int&gt;. Callers in this code use GetActionDelegateType for void methods instead.
        /// </summary>
        public static Type GetFuncDelegateType(this MethodInfo methodInfo)
        {
            var parameterInfos = methodInfo.GetParameters();
            var funcTypes = new Type[parameterInfos.Length + 1];
            for (int i = 0; i < parameterInfos.Length; i++)
                funcTypes[i] = parameterInfos[i].ParameterType;
            funcTypes[funcTypes.Length - 1] = methodInfo.ReturnType;
            return Expression.GetFuncType(funcTypes);
        }

        /// <summary>
        /// Uses the same layout with no return slot. A parameterless method gives an empty array,
        /// which maps to the plain Action type.
        /// </summary>
        public static Type GetActionDelegateType(this MethodInfo methodInfo)
        {
            var parameterInfos = methodInfo.GetParameters();
            var funcTypes = new Type[parameterInfos.Length];
            for (int i = 0; i < parameterInfos.Length; i++)
                funcTypes[i] = parameterInfos[i].ParameterType;
            return Expression.GetActionType(funcTypes);
        }
    }
}
