/*
 * Builds typed delegates that read or write a property or field of one fixed instance, and chains
 * a getter and a setter into a parameterless copy action. Property accessors bind directly to the
 * public get or set method through Delegate.CreateDelegate. Field accessors and the untyped
 * converter are compiled from expression trees. Each call reflects or compiles again.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Reflection
{
    /// <summary>
    /// A collection of extension methods for the <see cref="PropertyInfo"/> system type.
    /// </summary>
    [ComVisible(false)]
    public static class PropertyBuilderExtensionMethods
    {
        public static Func<T> BuildGetter<T>(this PropertyInfo propertyInfo, object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            // GetGetMethod() without arguments returns only a public getter, so a non-public
            // getter also raises this exception.
            if (propertyInfo.GetGetMethod() == null)
                throw new ArgumentException("Property has no getter", "propertyInfo");

            // T must be compatible with the property type for binding; Func<object> over an int
            // property fails, because a value-type return does not bind covariantly.
            return (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), instance, propertyInfo.GetGetMethod());
        }

        public static Action<T> BuildSetter<T>(this PropertyInfo propertyInfo, object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            if (propertyInfo.GetSetMethod() == null)
                throw new ArgumentException("Property has no setter", "propertyInfo");

            return (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), instance, propertyInfo.GetSetMethod());
        }

        public static Action Connect<T>(object source, PropertyInfo getter, object dest, PropertyInfo setter)
        {
            var getFunc = getter.BuildGetter<T>(source);
            var setAction = setter.BuildSetter<T>(dest);
            // Values are read and written each time the returned action runs, not when it is
            // built.
            return () => setAction(getFunc());
        }

        public static Action Connect<TSource, TDest>(object source, PropertyInfo getter, object dest, PropertyInfo setter, Func<TSource, TDest> converter)
        {
            var getFunc = getter.BuildGetter<TSource>(source);
            var setAction = setter.BuildSetter<TDest>(dest);
            // The converter runs on every invocation, between the read from source and the write
            // to dest.
            return () => setAction(converter(getFunc()));
        }

        public static Func<T> BuildGetter<T>(this FieldInfo fieldInfo, object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            // The instance is embedded as a constant, so the delegate holds a reference to it and
            // always reads that object's field.
            return Expression.Lambda<Func<T>>(Expression.Field(Expression.Constant(instance), fieldInfo)).Compile();
        }
        
        public static Action<T> BuildSetter<T>(this FieldInfo fieldInfo, object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            var objInstance = Expression.Constant(instance);
            var paramFieldValue = Expression.Parameter(typeof(T));
            return Expression.Lambda<Action<T>>(
                Expression.Assign(
                    Expression.Field(objInstance, fieldInfo),
                    paramFieldValue),
                paramFieldValue).Compile();
        }

        /// <summary>
        /// Chains three casts: object to sourceType, sourceType to destinationType, then back to
        /// object. Building throws InvalidOperationException if no conversion exists between the
        /// two types. For example, int to double turns a boxed 3 into a boxed 3.0, while a boxed
        /// long passed when sourceType is int throws InvalidCastException at call time.
        /// </summary>
        public static Func<object,object> CreateUntypedConverter(this Type sourceType, Type destinationType)
        {
            var arg = Expression.Parameter(typeof(object));
            return Expression.Lambda<Func<object, object>>(
                Expression.Convert(
                    Expression.Convert(
                    Expression.Convert(arg, sourceType),
                    destinationType),
                    typeof(object)),
                arg).Compile();
        }
    }
}
