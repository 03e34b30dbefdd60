using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Helpers that build expression-tree fragments over pin instances. Each pin is embedded as a
    /// constant, so a compiled tree stays bound to those exact pin objects.
    /// </summary>
    [ComVisible(false)]
    public static class PinsExpressionExtensions
    {
        /// <summary>
        /// Returns an expression to the Value property of a pin instance
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static Expression ValuePropertyExpression(this IDataSourcePinInstance instance) => Expression.Property(Expression.Constant(instance), "Value");

        /// <summary>
        /// Returns an expression to the Value property of a pin instance
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static Expression ValuePropertyExpression(this IDataSinkPinInstance instance) => Expression.Property(Expression.Constant(instance), "Value");

        /// <summary>
        /// Requires that the pin's Value type has a SliceCount property. If it does not, this
        /// throws when the expression is built, not when it is evaluated.
        /// </summary>
        public static Expression SliceCountPropertyExpression(this IDataSinkPinInstance instance) => Expression.Property(ValuePropertyExpression(instance), "SliceCount");
        public static Expression SliceCountPropertyExpression(this IDataSourcePinInstance instance) => Expression.Property(ValuePropertyExpression(instance), "SliceCount");

        /// <summary>
        /// Assigns the given slice count expression to the source pin's Value.SliceCount, for
        /// example to resize the output to the spread max before a loop.
        /// </summary>
        public static Expression SetSliceCountExpression(this IDataSourcePinInstance instance, Expression spreadMaxVariableExpression) => Expression.Assign(SliceCountPropertyExpression(instance), spreadMaxVariableExpression); 

        /// <summary>
        /// Creates a default instance of provided source type (type has to have a parameterless-constructor) and assigns it to the pin instace's raw-value
        /// </summary>
        public static void AssignDefaultToSource(this IDataSourcePinInstance instance) => instance.RawValue = Activator.CreateInstance(instance.DataType);

        /// <summary>
        /// Wraps a few blocks into an if cluase for value change checks
        /// </summary>
        public static Expression WrapIfAnyChanged(this IChangedChecker[] changeCheckers, Expression block)
        {
            // These two lambdas only pick out the MethodInfo. The empty arrays are placeholders
            // that are never evaluated.
            var anyChangedCall = ExpressionSelector.SelectMethod(() => ChangedCheckerUtlities.AnyChanged(Array.Empty<IChangedChecker>()));
            var anySaveCall = ExpressionSelector.SelectMethod(() => ChangedCheckerUtlities.SaveAll(Array.Empty<IChangedChecker>()));

            // SaveAll runs even when nothing changed, so the checkers always keep the latest
            // values. An empty checker array depends on what AnyChanged returns for no elements.
            return Expression.Block
                (
                    Expression.IfThen(Expression.Call(anyChangedCall, Expression.Constant(changeCheckers)),
                    block),
                    Expression.Call(anySaveCall, Expression.Constant(changeCheckers))
                );
            
            
        }
    }
}
