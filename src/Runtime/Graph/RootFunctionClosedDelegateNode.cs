/*
 * Publishes a method as a delegate value on an output pin named "Output" instead of calling it
 * during evaluation. SetMethod only stores the method. The pin is built when AssignContainer runs,
 * so the method must be set before the container is assigned. Evaluate does nothing, because the
 * delegate stays fixed once published.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class RootFunctionClosedDelegateNode : IRootNodeInstance, IMethodAssigner
    {
        protected IRootNodeContainer container;
        private MethodInfo methodInfo;

        /// <summary>
        /// objectInstance is ignored. Expression.Call is given no target, so an instance method
        /// makes it throw.
        /// </summary>
        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        public MethodInfo MethodInfo
        {
            get { return methodInfo; }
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
            AssignMethod(methodInfo);
        }

        public void AssignMethod(MethodInfo function)
        {
            var parameterInfos = function.GetParameters();
            var inputExpressions = new List<ParameterExpression>();
            for (int i = 0; i < parameterInfos.Length; i++)
            {
                var inputParExpression = Expression.Parameter(parameterInfos[i].ParameterType, parameterInfos[i].Name);
                inputExpressions.Add(inputParExpression);
            }

            // The parameters mirror the method one to one. For example, int Add(int a, int b)
            // compiles to a delegate taking a and b and returning Add(a, b).
            var lambda = Expression.Lambda(Expression.Call(function, inputExpressions), inputExpressions).Compile();

            var delegateType = function.ReturnType == typeof(void) ? function.GetActionDelegateType() : function.GetFuncDelegateType();

            // The assignment is itself compiled and run once, storing the delegate in the new
            // pin's RawValue. The Convert gives it the Func or Action type chosen above.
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
