/*
 * Runs the same per-slice stateful loop as the variant with new(), but TState has no constructor
 * constraint; new states come from the elementConstructor given at construction.
 * BuildStatefulOperator builds the loop and returns the action Evaluate runs, buildResult with the
 * input pins, and a disposable. SetMethod has to come before AssignContainer, which builds only
 * when a method is stored.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class RootStatefulFunctionSlicewiseNodeWithImport<TState> : IRootNodeInstance, IDisposable, IMethodAssigner
    {
        private MethodLoopGenerator.MethodLoopBuildResult buildResult;

        protected IRootNodeContainer container;
        private Action evaluateAction;
        private MethodInfo methodInfo;
        private Spread<TState> stateArray = new Spread<TState>(0);
        private Func<TState> elementConstructor;

        private IDisposable disposeTask;
        private MethodLoopGenerator generator;

        /// <summary>
        /// elementConstructor is stored as given. It is later passed both inside the resize
        /// expression and as resizeStateArgument.
        /// </summary>
        public RootStatefulFunctionSlicewiseNodeWithImport(MethodLoopGenerator generator, Func<TState> elementConstructor)
        {
            this.elementConstructor = elementConstructor;
            if (generator == null)
                throw new ArgumentNullException("generator");

            this.generator = generator;
        }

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
            evaluateAction();
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (methodInfo != null)
                AssignMethod(methodInfo);
        }

        /// <summary>
        /// Returns the largest input slice count, at least 1, or 0 once any input is null or has no
        /// slices. Counts 2 and 4 give 4, while a single null input gives 0 even next to larger
        /// counts. Because it reads buildResult, it only gives a correct result after AssignMethod.
        /// </summary>
        private Int32 CalculateSpreadMax()
        {
            var maxLength = 1;

            for (int i = 0; i < buildResult.InputPins.Length; i++)
            {
                var spreadValue = (ISliceCount)buildResult.InputPins[i].RawValue;
                if (spreadValue == null || spreadValue.SliceCount == 0)
                    return 0;
                maxLength = Math.Max(maxLength, spreadValue.SliceCount);
            }
            return maxLength;
        }

        public void AssignMethod(MethodInfo methodInfo)
        {
            // The resize method is SpreadExtensions.ResizeAndAppend with elementConstructor, so
            // resizing the state array draws on that delegate instead of a parameterless
            // constructor.
            var args = new MethodLoopGenerator.MethodLoopBuildInfo
            {
                callingNode = this,
                methodCall = methodInfo,
                spreadMaxCall = ((Expression<Action>)(() => CalculateSpreadMax())).SelectMethod(),
                resizeStateMethod = ((Expression<Action>)(() => SpreadExtensions.ResizeAndAppend(this.stateArray, 5, this.elementConstructor))).SelectMethod(),
                stateArray = this.stateArray,
                stateType = typeof(TState),
                resizeStateArgument = this.elementConstructor
            };

            evaluateAction = generator.BuildStatefulOperator(container, args, out buildResult, out disposeTask);

            // With a FlowControlAttribute, the container gets a flow-control entry whose name and
            // default come from the attribute.
            var t = methodInfo.GetCustomAttribute<FlowControlAttribute>();
            if (t != null)
            {
                container.AppendFlowControl(t.Name, t.Default);
            }
        }

        /// <summary>
        /// Disposes only what the generator returned, and does nothing if AssignMethod never ran.
        /// </summary>
        public void Dispose()
        {
            if (disposeTask != null)
                disposeTask.Dispose();
        }
    }
}
