/*
 * Adds lookup, creation, string assignment and reflection-based registration of named parameters
 * to an INodeContainer. GetParameter scans Parameters in order, and SetParameter uses it to push a
 * string through SetValueAsString. RegisterProperty takes a lambda selector, extracts the member
 * it names and passes it to AttachProperty. RegisterProperties does the same for every public
 * property or field that CanCreate accepts. It calls the generic AttachProperty through reflection
 * because each member's type is known only at runtime.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.API
{
    [ComVisible(false)]
	public static class NodeContainerExtensionMethods
	{
		/// <summary>
		/// Returns the first parameter whose Name equals name by ordinal, case-sensitive
		/// comparison, or null when none matches; any later parameter with the same name is never
		/// reached.
		/// </summary>
		public static INodeParameter GetParameter(this INodeContainer container, string name)
		{
			for(int i = 0; i < container.Parameters.Count; i++)
			{
				INodeParameter p = container.Parameters[i];
				if (p.Name == name)
				{
					return p;
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing when the parameter is missing or the value is null or empty, so a parameter
		/// cannot be cleared to an empty string this way.
		/// </summary>
		/// <summary>
		/// Creates the parameter with the default value of T.
		/// </summary>
		public static INodeParameter<T> CreateParameter<T>(this INodeContainer container, string name)
		{
			return container.CreateParameter<T>(name, default(T));
		}

		public static void SetParameter(this INodeContainer container, string name, string value)
		{
			var p = container.GetParameter(name);
			if(p != null && !string.IsNullOrEmpty(value))
				p.SetValueAsString(value);
		}

		public static void RegisterProperty<TProperty>(this INodeContainer container, object instance, Expression<Func<TProperty>> propertySelector, string name)
		{
			// The selector is expected to be a lambda such as () => obj.Prop, from which
			// ExpressionSelector takes the member; instance is the object that member is read
			// from.
			var member = ExpressionSelector.SelectMember<TProperty>(propertySelector);
			container.AttachProperty<TProperty>(instance, member, name);
		}

		public static void RegisterProperty<TProperty>(this INodeContainer container, object instance, Expression<Func<TProperty>> propertySelector)
		{
			var member = ExpressionSelector.SelectMember<TProperty>(propertySelector);
			// Without an explicit name, the parameter is named after the member itself.
			container.AttachProperty<TProperty>(instance, member, member.Name);
		}

		public static void RegisterProperties<TType>(this INodeContainer container, TType instance, Predicate<MemberInfo> predicate = null, Func<MemberInfo, string> namereplacer = null)
		{
			container.RegisterProperties(instance, typeof(TType), predicate, namereplacer);
		}

		public static void RegisterProperties(this INodeContainer container, object instance, Type objectType, Predicate<MemberInfo> predicate = null, Func<MemberInfo, string> namereplacer = null)
		{
			// Builds the open generic AttachProperty<T> definition from a dummy lambda. Only the
			// method's shape is used: the int, the nulls and the empty string are never passed,
			// and the method is closed over each member's type below.
			var method = ExpressionSelector.SelectMethod(() => container.AttachProperty<int>(null, null, "")).GetGenericMethodDefinition();
			// GetMembers with no binding flags returns public members only, both instance and
			// static.
			var members = objectType.GetMembers();
			foreach (var member in members)
			{
				if (member.CanCreate(predicate))
				{
					string propertyName;
					// Naming precedence: the replacer wins if given, then a NameAttribute on the
					// member, then the member's own name.
					if (namereplacer != null)
					{
						propertyName = namereplacer(member);
					}
					else
					{
						var customNameAttribute = member.GetCustomAttribute<NameAttribute>();
						propertyName = customNameAttribute == null ? member.Name : customNameAttribute.Name;
					}

					var type = member.PropertyOrFieldType();
					// A failure inside AttachProperty reaches the caller wrapped in a
					// TargetInvocationException, because the call goes through MethodInfo.Invoke.
					method.MakeGenericMethod(type).Invoke(container, new object[] { instance, member, propertyName });
				}
			}
		}

		/// <summary>
		/// A member qualifies if it is a field or a property with a public getter, carries no
		/// IgnoreAttribute, and passes the predicate. A null predicate accepts everything, so a
		/// write-only property is still rejected.
		/// </summary>
		private static bool CanCreate(this MemberInfo memberInfo, Predicate<MemberInfo> predicate = null)
		{
			if (predicate == null)
			{
				predicate = p => true;
			}

			if (memberInfo.IsProperty() || memberInfo.IsField())
			{
				if (memberInfo.IsProperty() && ((PropertyInfo)memberInfo).GetGetMethod() == null)
				{
					return false;
				}
				var ignoreAttr = memberInfo.GetCustomAttributes<IgnoreAttribute>().FirstOrDefault();
				if (ignoreAttr == null && predicate(memberInfo))
				{
					return true;
				}
			}
			return false;
		}
	}
}
