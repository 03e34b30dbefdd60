/*
 * Extracts reflection members from lambda expressions such as () => obj.Field or () =>
 * obj.Method(). Each method checks the kind of the body node and throws ArgumentException with a
 * message when it does not match. SelectMember accepts a field or a property, while SelectField
 * and SelectProperty each accept only their own kind. SelectMethod, an extension on
 * Expression<Action>, returns the called method. The lambda is only inspected, never compiled or
 * invoked.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Reflection
{
    [ComVisible(false)]
    public static class ExpressionSelector
    {
        public static MemberInfo SelectMember<TMember>(Expression<Func<TMember>> memberSelector)
        {
            if (memberSelector == null)
                throw new ArgumentNullException("fieldSelector");

            // A body wrapped in a conversion is a UnaryExpression, not a MemberExpression, and is
            // rejected here. For example, () => (object)x.Count selected with TMember as object
            // takes this path.
            var body = memberSelector.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression's body must be a MemberExpression.", "fieldSelector");

            if (body.Member is FieldInfo || body.Member is PropertyInfo)
                return body.Member;
            else
                throw new ArgumentException("The expression's body must identify a property or a field.", "fieldSelector");
        }

        public static FieldInfo SelectField<TField>(Expression<Func<TField>> fieldSelector)
        {
            if (fieldSelector == null)
                throw new ArgumentNullException("fieldSelector");

            var body = fieldSelector.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression's body must be a MemberExpression.", "fieldSelector");

            // Static and instance fields both pass, and the target object written in the
            // expression is ignored.
            var field = body.Member as FieldInfo;
            if (field == null)
                throw new ArgumentException("The expression's body must identify a field, not a property or other member.", "fieldSelector");

            return field;
        }

        public static PropertyInfo SelectProperty<TProperty>(Expression<Func<TProperty>> propertySelector)
        {
            if (propertySelector == null)
                throw new ArgumentNullException("propertySelector");

            var body = propertySelector.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression's body must be a MemberExpression.", "propertySelector");

            var property = body.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException("The expression's body must identify a property, not a field or other member.", "propertySelector");

            return property;
        }

        public static MethodInfo SelectMethod(this Expression<Action> methodSelector)
        {
            if (methodSelector == null)
                throw new ArgumentNullException("methodSelector");

            // With chained calls only the outermost call counts, so () => a.B().C() yields C.
            var body = methodSelector.Body as MethodCallExpression;
            if (body == null)
                throw new ArgumentException("The expression's body must be a MethodCallExpression.", "methodSelector");

            return body.Method;
        }
    }
}
