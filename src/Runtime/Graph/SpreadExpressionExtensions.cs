/*
 * Builds expression-tree calls to the indexer of `Spread<T>` for a given element type, letting
 * generated code read or write one slice by index. By-ref parameter types are reduced to their
 * plain type first, so both `T` and `T&` map to the same `Spread<T>`.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Graph
{
	public static class SpreadExpressionExtensions
	{
		public static MethodInfo SpreadGetter(this Type type)
		{

			// Removing `&` turns a by-ref type name such as `System.Single&` into `System.Single`,
			// so a `ref` or `out` parameter type resolves to its element type.
			var elementType = Type.GetType(type.AssemblyQualifiedName.Replace("&", ""));
			var props = typeof(Spread<>).MakeGenericType(elementType).GetProperties();
			// Takes the first property with index parameters; `First` throws if `Spread<T>` had
			// none.
			return props.Where(p => p.GetIndexParameters().Any()).First().GetGetMethod();
		}

		public static MethodInfo SpreadSetter(this Type type)
		{
			var elementType = Type.GetType(type.AssemblyQualifiedName.Replace("&", ""));
			var props = typeof(Spread<>).MakeGenericType(elementType).GetProperties();
			return props.Where(p => p.GetIndexParameters().Any()).First().GetSetMethod();
		}

		/// <summary>
		/// Emits `instance[index]` via the getter, with `type` as the element type.
		/// </summary>
		public static Expression SpreadGetterExpression(this Type type, Expression instanceExpression, Expression indexExpression)
		{
			return Expression.Call(instanceExpression, type.SpreadGetter(), indexExpression);
		}

		public static Expression SpreadSetterExpression(this Type type, Expression instanceExpression, Expression indexExpression, Expression valueExpression)
		{
			return Expression.Call(instanceExpression, type.SpreadSetter(), indexExpression, valueExpression);
		}
	}
}
