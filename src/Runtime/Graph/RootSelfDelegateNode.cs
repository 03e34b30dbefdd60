/*
 * Publishes a method as a delegate on an output pin instead of running it on each evaluation, so
 * Evaluate does nothing. SetMethod has to come before AssignContainer, because AssignContainer
 * builds the pins and the delegate only when a method is already stored.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class RootSelfDelegateNode : IRootNodeInstance, IMethodAssigner
    {
        protected IRootNodeContainer container;
        private MethodInfo methodInfo;
        private FriendlyDefaultFactory friendlyDefaultFactory;

        public RootSelfDelegateNode(FriendlyDefaultFactory friendlyDefaultFactory)
        {
            if (friendlyDefaultFactory == null)
                throw new System.ArgumentNullException("friendlyDefaultFactory");

            this.friendlyDefaultFactory = friendlyDefaultFactory;
        }

        /// <summary>
        /// Only the method is kept and the object instance is dropped. AssignMethod builds the call
        /// with no target, so the method has to be static.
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
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (methodInfo != null)
                AssignMethod(methodInfo);
        }

        public void AssignMethod(MethodInfo function)
        {
            var args = new List<Expression>();

            var parameters = function.GetParameters();

            // Each parameter becomes an input pin through the container, and the expression the
            // container returns is used as the call argument. Pin values are therefore read each
            // time the delegate runs, not here.
            for (int i = 0; i < parameters.Length; i++)
            {
                args.Add(
                    container.CreateInputFromParameter(container.Context, parameters[i], friendlyDefaultFactory, out var p1)
                );
            }

            var call = Expression.Call(function, args);

            // The delegate type follows the return type. A void method is exposed as an Action,
            // because it cannot be converted to Func<void>.
            var invoker = Expression.Lambda(call).Compile();

            var funcType = function.ReturnType == typeof(void)
                ? typeof(System.Action)
                : typeof(System.Func<>).MakeGenericType(function.ReturnType);

            // Builds a one-off lambda and runs it at once. It stores the compiled invoker,
            // converted to funcType, as the raw value of a new custom output named "Output".
            var lambda = Expression.Lambda(
                Expression.Assign(Expression.PropertyOrField(
                    Expression.Constant(container.CreateCustomOutput("Output", funcType)),
                    "RawValue"),
                    Expression.Convert(Expression.Constant(invoker), funcType))
                ).Compile().DynamicInvoke();
        }
    }
}
