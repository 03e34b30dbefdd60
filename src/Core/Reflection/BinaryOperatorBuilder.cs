using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Reflection
{
    /// <summary>
    /// Helper methods to generate binary operators.
    /// </summary>
    [ComVisible(false)]
    public static class BinaryOperatorBuilder
    {
        /// <summary>
        /// Builds a binary operator.
        /// </summary>
        /// <typeparam name="T">
        /// A type that supports the <paramref name="expressionGetter"/> binary operator.
        /// </typeparam>
        /// <param name="expressionGetter">
        /// A lambda expression that returns a binary operator expression if given two parameter expressions.
        /// </param>
        /// <returns>
        /// A lambda function that maps to the <paramref name="expressionGetter"/>
        /// operation, e.g. if <paramref name="expressionGetter"/> returns an addition expression,
        /// this method will compile the whole expression and wrap it in a function that accepts
        /// two <typeparamref name="T"/> arguments and returns one.
        /// </returns>
        public static Func<T, T, T> BuildBinaryOperator<T>(Func<Expression, Expression, BinaryExpression> expressionGetter)
        {
            // Both operands share type T; the returned expression must produce T, or Lambda throws
            // when the delegate is built.
            var arg1 = Expression.Parameter(typeof(T));
            var arg2 = Expression.Parameter(typeof(T));
            // Compiling is costly, so callers should build once and reuse the delegate. For
            // example, passing Expression.Add with int yields (a, b) => a + b, and f(2, 3) is 5.
            return Expression.Lambda<Func<T, T, T>>(
                expressionGetter(arg1, arg2),
                arg1, // parameter of the expression
                arg2  // parameter of the expression
            ).Compile();
        }

        /// <summary>
        /// Builds a binary predicate operator.
        /// </summary>
        /// <typeparam name="T">
        /// A type that supports the <paramref name="expressionGetter"/> binary operator.
        /// </typeparam>
        /// <param name="expressionGetter">
        /// A lambda expression that returns a binary operator expression if given two parameter expressions.
        /// </param>
        /// <returns>
        /// A lambda function that maps to the <paramref name="expressionGetter"/>
        /// operation, e.g. if <paramref name="expressionGetter"/> returns an equality expression,
        /// this method will compile the whole expression and wrap it in a function that accepts
        /// two <typeparamref name="T"/> arguments and returns a boolean.
        /// </returns>
        public static Func<T, T, bool> BuildPredicateOperator<T>(Func<Expression, Expression, BinaryExpression> expressionGetter)
        {
            // The expression must produce bool; passing Expression.Equal with int gives a delegate
            // where f(4, 4) is true.
            var arg1 = Expression.Parameter(typeof(T));
            var arg2 = Expression.Parameter(typeof(T));
            // Types without the matching operator make expressionGetter throw
            // InvalidOperationException before anything is compiled.
            return Expression.Lambda<Func<T, T, bool>>(
                expressionGetter(arg1, arg2),
                arg1, // parameter of the expression
                arg2  // parameter of the expression
                ).Compile();
        }
    }
}
