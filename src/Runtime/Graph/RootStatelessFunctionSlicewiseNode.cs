/*
 * Runs a method once per slice with no per-slice state, optionally on an object instance given
 * through SetMethod. BuildStatelessOperator builds the loop and returns the action Evaluate runs,
 * buildResult with the input pins, and a disposable. The instance is passed as ServiceInstance,
 * and Dispose releases it along with the disposable.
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
    public class RootStatelessFunctionSlicewiseNode : IRootNodeInstance, IMethodAssigner, IDisposable
    {
        private MethodLoopGenerator.MethodLoopBuildResult buildResult;

        protected IRootNodeContainer container;
        private Action evaluateAction;
        private MethodInfo methodInfo;
        private object instanceObject;

        private IDisposable disposeTask;
        private MethodLoopGenerator generator;

        public RootStatelessFunctionSlicewiseNode(MethodLoopGenerator generator)
        {
            if (generator == null)
                throw new ArgumentNullException("generator");

            this.generator = generator;
        }

        /// <summary>
        /// Must be called before AssignContainer for the build to happen there.
        /// </summary>
        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            instanceObject = objectInstance;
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
        /// Computes how many slices to run: the largest input count, with 1 as the floor, or 0 when
        /// any input is null or empty. Inputs with 4 and 1 slices give 4, and no inputs give 1.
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
            // Unlike the stateful nodes, no state array or resize method is passed here, only the
            // method, the instance and the slice-count method.
            var args = new MethodLoopGenerator.MethodLoopBuildInfo
            {
                callingNode = this,
                methodCall = methodInfo,
                ServiceInstance = instanceObject,
                spreadMaxCall = ((Expression<Action>)(() => CalculateSpreadMax())).SelectMethod()
            };

            evaluateAction = generator.BuildStatelessOperator(container, args, out buildResult, out disposeTask);

            var t = methodInfo.GetCustomAttribute<FlowControlAttribute>();
            if(t != null)
            {
                container.AppendFlowControl(t.Name, t.Default);
            }
        }

        public void Dispose()
        {
            // The instance is cleared after disposal, so a second Dispose does not dispose it
            // again.
            if(instanceObject != null)
            {
                instanceObject.DisposeIfNeeded();
                instanceObject = null;
            }
           

            if (disposeTask != null)
                disposeTask.Dispose();
        }
    }
}
