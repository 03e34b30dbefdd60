/*
 * Publishes a method as a one-argument delegate. Every parameter but one becomes an input pin, and
 * the remaining head parameter stays open as the delegate's argument. With head true the open
 * parameter is the first one, otherwise the last. The delegate is built once and stored on an
 * "Output" pin, and Evaluate does nothing afterwards. The closed arguments are read from their
 * input pins each time the delegate runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class RootFunctionPartialDelegateNode : IRootNodeInstance, IMethodAssigner
    {
        private FriendlyDefaultFactory friendlyDefaultFactory;
        protected IRootNodeContainer container;
        public MethodInfo MethodInfo
        {
            get { return methodInfo; }
        }
        private MethodInfo methodInfo;
        private bool head;

        public RootFunctionPartialDelegateNode(FriendlyDefaultFactory friendlyDefaultFactory)
        {
            if (friendlyDefaultFactory == null)
                throw new ArgumentNullException("friendlyDefaultFactory");

            this.friendlyDefaultFactory = friendlyDefaultFactory;
        }

        /// <summary>
        /// Only stores the values. AssignContainer builds the delegate later from them.
        /// </summary>
        public void SetMethod(MethodInfo methodInfo, bool head)
        {
            this.methodInfo = methodInfo;
            this.head = head;
        }

        public void Evaluate()
        {
            // A delegate can never change until server restart, it cannot lose the ability to be called
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            if (methodInfo != null)
                // Initial creation, when a method was assigned
                AssignMethod(methodInfo, head);
        }

        /// <summary>
        /// Builds right away with head true and ignores objectInstance, so the container must
        /// already be assigned. methodInfo is not stored here, so MethodInfo stays unset.
        /// </summary>
        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            AssignMethod(methodInfo, true);
        }

        public void AssignMethod(MethodInfo function, bool head)
        {
            var expressions = new List<Expression>();

            var parameterInfos = function.GetParameters();

            // The method needs at least one parameter, since the head type comes from its first or
            // last one.
            var type = !head ? parameterInfos.Last().ParameterType : parameterInfos[0].ParameterType;

            var headInputExpression = Expression.Parameter(type, "headInput");

            // For f(a, b, c) with head true, pins are made for b and c and the delegate is x =>
            // f(x, b, c). With head false, pins are made for a and b and the delegate is x => f(a,
            // b, x).
            if (head)
            {
                for (int i = 1; i < parameterInfos.Length; i++)
                {
                    IDataSinkPinInstance dp;
                    expressions.Add(container.CreateInputFromParameter(container.Context, parameterInfos[i], friendlyDefaultFactory, out dp));
                }
            }
            else
            {
                for (int i = 0; i < parameterInfos.Length - 1; i++)
                {
                    IDataSinkPinInstance dp;
                    expressions.Add(container.CreateInputFromParameter(container.Context, parameterInfos[i], friendlyDefaultFactory, out dp));
                }
            }
            var expressionsOut = new List<Expression>();
            var args = expressions.AsEnumerable();
            if (head)
                expressionsOut.Add(headInputExpression);
            expressionsOut.AddRange(args);
            if (!head)
                expressionsOut.Add(headInputExpression);

            // Only headInputExpression is a lambda parameter. The other arguments are reads of the
            // pins' Value, evaluated on every call.
            var lambda = Expression.Lambda(Expression.Call(function, expressionsOut), headInputExpression).Compile();

            // Action<T> or Func<T, TResult> over the head type T, matching the one-argument lambda
            // compiled above.
            var delegateType = function.ReturnType == typeof(void)
                ? typeof(Action<>).MakeGenericType(new Type[]{type}) 
                : typeof(Func<,>).MakeGenericType(new Type[]{type, function.ReturnType});

            // Compiled and run once to store the delegate in the new pin's RawValue, converted to
            // the type chosen above.
            var output = Expression
                .Lambda(
                    Expression.Assign(
                        Expression.PropertyOrField(
                            Expression.Constant(container.CreateCustomOutput("Output", delegateType)), "RawValue"),
                            Expression.Convert(
                                Expression.Constant(lambda), delegateType))
                ).Compile().DynamicInvoke();
        }
    }
}
