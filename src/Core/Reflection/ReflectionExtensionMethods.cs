/*
 * Stateless reflection helpers: creating instances, reading attributes, finding the type behind a
 * field or property, testing generic container shapes, building Func and Action delegate types
 * from a method signature, and scanning the public types of assemblies. Overloads that take a
 * MethodInfo collect its return and parameter types and pass them on to the Type-based delegate
 * builders. The enumerable SearchAssemblyTypes loops into the single-assembly overload, which
 * applies the predicate and callback to each exported type. PropertyOrFieldType(MemberInfo) fits
 * the FieldInfo or PropertyInfo returned by ExpressionSelector.SelectMember.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Reflection
{
    /// <summary>
    /// A collection of extension methods for the <see cref="Type"/> system type.
    /// </summary>
    [ComVisible(false)]
    public static class ReflectionExtensionMethods
    {
        #region Static
        /// <summary>
        /// Throws if no constructor matches arguments, or if the created object is not a TInstance.
        /// </summary>
        public static TInstance ActivateInstance<TInstance>(this Type type, params object[] arguments)
        {
            // Activator picks the constructor from the runtime types of arguments; when TInstance
            // is a value type the cast unboxes the created object.
            return (TInstance)Activator.CreateInstance(type, arguments);
        }

        /// <summary>
        /// defaultAttribute is returned only when the type has no TAttribute.
        /// </summary>
        public static TAttribute GetAttributeOrDefault<TAttribute>(this Type type, TAttribute defaultAttribute) where TAttribute : Attribute
        {
            // GetCustomAttribute<T> also matches subclasses of TAttribute and attributes inherited
            // from base types, and throws AmbiguousMatchException when more than one matches.
            var attribute = type.GetTypeInfo().GetCustomAttribute<TAttribute>();
            if (attribute == null)
                return defaultAttribute;
            return attribute;
        }

        public static bool HasAttribute<TAttribute>(this Type type) where TAttribute : Attribute
        {
            // This is the same lookup as GetAttributeOrDefault, made through the MemberInfo
            // overload, so several matching attributes make it throw rather than return true.
            return type.GetCustomAttribute<TAttribute>() != null;
        }

        /// <summary>
        /// Fields are checked before properties, so a field wins when both share the name.
        /// </summary>
        public static Type PropertyOrFieldType(this Type type, string propertyOrFieldName, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
        {
            // With the default flags only public instance members are found. Pass
            // BindingFlags.Static, for example, to look up static members instead.
            var fi = type.GetField(propertyOrFieldName, bindingFlags);
            if (fi != null)
                return fi.FieldType;
            var pi = type.GetProperty(propertyOrFieldName, bindingFlags);
            if (pi != null)
                return pi.PropertyType;
            // Reached when neither lookup finds anything, including when a member with that name
            // exists but is excluded by bindingFlags.
            throw new ArgumentException("memberInfo", "muse be a field or a property");
        }

        public static bool IsProperty(this MemberInfo memberInfo)
        {
            return memberInfo is PropertyInfo;
        }

        public static PropertyInfo[] GetPublicInstanceProperties(this Type type)
        {
            // Inherited public instance properties are included, and a type with none gives an
            // empty array.
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }

        public static PropertyInfo GetPublicInstanceProperty(this Type type, string name)
        {
            // Returns null when no property matches, and throws AmbiguousMatchException when
            // several public instance properties share the name, such as one hidden with new.
            return type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
        }

        public static PropertyInfo[] GetPublicInstancePropertiesWithGetter(this Type type)
        {
            // GetGetMethod() with no argument returns only a public getter, so a property with a
            // private getter is left out.
            return type.GetPublicInstanceProperties().Where(pi => pi.GetGetMethod() != null).ToArray();
        }

        public static PropertyInfo[] GetPublicInstancePropertiesWithSetter(this Type type)
        {
            // As with getters, only a public setter counts; a property declared { get; private
            // set; } is excluded.
            return type.GetPublicInstanceProperties().Where(pi => pi.GetSetMethod() != null).ToArray();
        }

        public static bool IsField(this MemberInfo memberInfo)
        {
            return memberInfo is FieldInfo;
        }
        
        /// <summary>
        /// Matches only the open generic definition; for example, List&lt;int&gt; against
        /// List&lt;&gt; is true, and any element type passes.
        /// </summary>
        public static bool IsElementContainer(this Type type, Type genericContainerType)
        {
            // A non-generic type, or a closed genericContainerType, always gives false.
            if (type.IsGenericType && genericContainerType.IsGenericTypeDefinition)
                return type.GetGenericTypeDefinition() == genericContainerType;
            return false;
        }

        public static bool IsElementContainer<T>(this Type type, Type genericContainerType)
        {
            // typeof(T) becomes the exact element type; for example,
            // IsElementContainer<int>(typeof(List<int>), typeof(List<>)) is true.
            return IsElementContainer(type, genericContainerType, typeof(T));
        }

        /// <summary>
        /// Requires an exact element match: List&lt;string&gt; against List&lt;&gt; with object is
        /// false.
        /// </summary>
        public static bool IsElementContainer(this Type type, Type genericContainerType, Type elementType)
        {
            if (type.IsGenericType && genericContainerType.IsGenericTypeDefinition)
            {
                // MakeGenericType throws ArgumentException when genericContainerType does not take
                // exactly one type argument, such as Dictionary<,>, or when elementType breaks its
                // constraints.
                var typeToTest = genericContainerType.MakeGenericType(new Type[] { elementType });
                return type == typeToTest;
            }
            return false;
        }

        /// <summary>
        /// Reads as type being assignable from otherType, so the direction is other to type.
        /// </summary>
        public static bool IsCastable(this Type type, Type otherType)
        {
            // For example, typeof(object).IsCastable(typeof(string)) is true and the reverse is
            // false; user-defined implicit conversions are not considered.
            return type.IsAssignableFrom(otherType);
        }

        public static bool IsClassOrInterface(this Type type)
        {
            // IsClass is also true for delegates and arrays, while structs and enums give false.
            return type.IsClass || type.IsInterface;
        }

        public static bool IsConcreteClass(this Type type)
        {
            // Static classes are abstract in metadata, so they report false here.
            return type.IsClass && !type.IsAbstract;
        }

        public static Type PropertyOrFieldType(this MemberInfo memberInfo)
        {
            // The field check comes first, and any other MemberInfo, such as a MethodInfo, falls
            // through to the throw below.
            if (memberInfo.IsField())
                return (memberInfo as FieldInfo).FieldType;
            else if (memberInfo.IsProperty())
                return (memberInfo as PropertyInfo).PropertyType;
            throw new ArgumentException("memberInfo", "muse be a field or a property");
        }

        /// <summary>
        /// Gets the last "Func" generic type that represents the method delegate.
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        public static Type GetFuncDelegateType(this MethodInfo methodInfo)
        {
            var returnType = methodInfo.ReturnType;
            // Parameter types keep their declared form, so a ref or out parameter adds a by-ref
            // type, which is not a valid generic argument for MakeGenericType.
            var inputsTypes = methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();
            // For example, string Parse(int a, bool b) yields Func<int,bool,string>.
            return GetFuncDelegateType(returnType, inputsTypes);
        }

        /// <summary>
        /// Gets the "Action" generic type that represents the method delegate.
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        public static Type GetActionDelegateType(this MethodInfo methodInfo)
        {
            var returnType = methodInfo.ReturnType;
            var inputsTypes = methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();
            // Only the parameter types shape the result; for example, void Log(string s, int n)
            // gives Action<string,int>.
            return GetActionDelegateType(returnType, inputsTypes);
        }

        /// <summary>
        /// Only public constructors count; a struct without an explicit one reports false.
        /// </summary>
        public static bool HasParameterlessConstructor(this Type type)
        {
            // An abstract class with a public parameterless constructor still reports true,
            // because only the constructor list is checked.
            return type.GetConstructors().Where(ci => ci.GetParameters().Length == 0).FirstOrDefault() != null;
        }

        #region From GroBuf
        /// <summary>
        /// The parameter count n selects the Func definition with n + 1 type arguments, filled from
        /// parameters in order followed by returnType.
        /// </summary>
        public static Type GetFuncDelegateType(Type returnType, params Type[] parameters)
        {
            // The return type always goes last. For example, int and string returning bool give
            // Func<int,string,bool>.
            var genericArgs = parameters.Concat(new[] { returnType }).ToArray();
            // With no parameters, genericArgs holds only the return type, giving Func<TResult>.
            if (parameters.Length == 0)
                return typeof(Func<>).MakeGenericType(genericArgs);
            if (parameters.Length == 1)
                return typeof(Func<,>).MakeGenericType(genericArgs);
            if (parameters.Length == 2)
                return typeof(Func<,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 3)
                return typeof(Func<,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 4)
                return typeof(Func<,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 5)
                return typeof(Func<,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 6)
                return typeof(Func<,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 7)
                return typeof(Func<,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 8)
                return typeof(Func<,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 9)
                return typeof(Func<,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 10)
                return typeof(Func<,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 11)
                return typeof(Func<,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 12)
                return typeof(Func<,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 13)
                return typeof(Func<,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 14)
                return typeof(Func<,,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 15)
                return typeof(Func<,,,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 16)
                return typeof(Func<,,,,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            // Func supports at most 16 inputs, so more than 16 parameters throws.
            throw new InvalidOperationException("Too many input parameters");
        }

        public static Type GetActionDelegateType(Type returnType, params Type[] parameters)
        {
            // Action takes only input types, so the parameter array is used as the type argument
            // list unchanged and its length equals the arity.
            var genericArgs = parameters;
            // No parameters maps to the non-generic Action, since no Action<> with zero type
            // arguments exists.
            if (parameters.Length == 0)
                return typeof(Action);
            if (parameters.Length == 1)
                return typeof(Action<>).MakeGenericType(genericArgs);
            if (parameters.Length == 2)
                return typeof(Action<,>).MakeGenericType(genericArgs);
            if (parameters.Length == 3)
                return typeof(Action<,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 4)
                return typeof(Action<,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 5)
                return typeof(Action<,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 6)
                return typeof(Action<,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 7)
                return typeof(Action<,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 8)
                return typeof(Action<,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 9)
                return typeof(Action<,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 10)
                return typeof(Action<,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 11)
                return typeof(Action<,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 12)
                return typeof(Action<,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 13)
                return typeof(Action<,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 14)
                return typeof(Action<,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 15)
                return typeof(Action<,,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            if (parameters.Length == 16)
                return typeof(Action<,,,,,,,,,,,,,,,>).MakeGenericType(genericArgs);
            // Action supports at most 16 inputs, so more than 16 parameters throws.
            throw new InvalidOperationException("Too many input parameters");
        }
        #endregion

        public static void SearchAssemblyTypes(this IEnumerable<Assembly> assemblies,
            Predicate<Type> typePredicate, Action<Type> typeFoundAction)
        {
            // Assemblies are searched in enumeration order, and an exception from one assembly
            // stops the ones after it.
            foreach (var assembly in assemblies)
                SearchAssemblyTypes(assembly, typePredicate, typeFoundAction);
        }

        public static void SearchAssemblyTypes(this Assembly assembly, Predicate<Type> typePredicate, Action<Type> typeFoundAction)
        {
            // Only public types are searched; an assembly that fails to load types throws out of
            // this method.
            var types = assembly.GetExportedTypes();
            for (int i = 0; i < types.Length; ++i)
            {
                Type t = types[i];
                // Each match is handed to typeFoundAction at once, in the order GetExportedTypes
                // returns them, and no list of results is built.
                if (typePredicate(t))
                    typeFoundAction(t);
            }
        }
    }
        #endregion

    
}
