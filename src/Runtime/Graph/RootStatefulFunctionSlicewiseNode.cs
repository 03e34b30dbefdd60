/*
 * Runs a method once per slice and gives each slice its own TState object, kept in stateArray.
 * MethodLoopGenerator.BuildStatefulOperator builds the loop and returns three things: the action
 * that Evaluate runs, buildResult with the input pins, and a disposable. The calls go in this
 * order: SetMethod, then AssignContainer, which calls AssignMethod. If Evaluate runs before that,
 * evaluateAction is still null.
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
    public class RootStatefulFunctionSlicewiseNode<TState> : IRootNodeInstance, IDisposable, IMethodAssigner where TState : new()
    {
        private MethodLoopGenerator.MethodLoopBuildResult buildResult;

        protected IRootNodeContainer container;
        private Action evaluateAction;
        private MethodInfo methodInfo;
        /// <summary>
        /// Starts with zero states and is handed to the generator together with ResizeWithNew, the
        /// method chosen for resizing it.
        /// </summary>
        private Spread<TState> stateArray = new Spread<TState>(0);

        private IDisposable disposeTask;
        private MethodLoopGenerator generator;

        public RootStatefulFunctionSlicewiseNode(MethodLoopGenerator generator)
        {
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
        /// Gives the slice count for one evaluation: the largest input count, starting from 1, but
        /// 0 as soon as any input is null or empty. Counts 3, 1 and 5 give 5; 3 and 0 give 0; no
        /// inputs give 1. It reads buildResult, so it only works after the build.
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
            // The two lambdas are expression trees and are not called here; SelectMethod turns
            // them into the method handles the generator receives.
            var args = new MethodLoopGenerator.MethodLoopBuildInfo
            {
                callingNode = this,
                methodCall = methodInfo,
                spreadMaxCall = ((Expression<Action>)(() => CalculateSpreadMax())).SelectMethod(),
                resizeStateMethod = ((Expression<Action>)(() => this.stateArray.ResizeWithNew(5))).SelectMethod(),
                stateArray = this.stateArray,
                stateType = typeof(TState)
            };

            evaluateAction = generator.BuildStatefulOperator(container, args, out buildResult, out disposeTask);

            // If the method has a FlowControlAttribute, the container gets a flow-control entry
            // with the attribute's name and default.
            var t = methodInfo.GetCustomAttribute<FlowControlAttribute>();
            if (t != null)
            {
                container.AppendFlowControl(t.Name, t.Default);
            }
        }

        public void Dispose()
        {
            if (disposeTask != null)
                disposeTask.Dispose();
        }
    }
}
