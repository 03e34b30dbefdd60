/*
 * Runs a reflected method as a stateful operator. One TState instance, created with the node, is
 * handed to the generator together with the container. The generator returns the delegate that
 * Evaluate runs and a handle that Dispose releases after the state. SetMethod only records the
 * method; AssignContainer builds the delegate once a method is known, and AssignMethod can also
 * build it directly.
 */
using System;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.API;
using System.Reflection;

namespace SeldaVik.Core.Nodes.Automaton
{
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class RootStatefulOperatorNode<TState> : IDisposable, IRootNodeInstance, IMethodAssigner where TState : new()
	{
		protected IRootNodeContainer container;
		
		private Action evaluateAction;

		private TState currentState = new TState();
		
		private MethodInfo methodInfo;

		private IDisposable disposeTask;

		private MethodOperatorGenerator generator;

		public RootStatefulOperatorNode(MethodOperatorGenerator generator)
		{
		    if (generator == null) throw new ArgumentNullException("generator");
		    this.generator = generator;
		}
		
		public TState CurrentState
		{
			get
			{
				return this.currentState;
			}
		}

		public void SetMethod(object objectInstance, MethodInfo methodInfo)
		{
			this.methodInfo = methodInfo;
		}
		
		public MethodInfo MethodInfo
		{
			get
			{
				return methodInfo;
			}
		}

		public void Evaluate()
		{
			// Requires a delegate built by AssignMethod; before that evaluateAction is null and
			// the call throws.
			this.evaluateAction();
		}
		
		public void Dispose()
		{
		    Utilities.DisposeIfNeeded(this.currentState);
			if (this.disposeTask != null) this.disposeTask.Dispose();
		}

		public void AssignContainer(IRootNodeContainer container)
		{
			this.container = container;
			if (this.methodInfo != null) this.AssignMethod(this.methodInfo);
		}

		public void AssignMethod(System.Reflection.MethodInfo function)
		{
			this.evaluateAction = this.generator.BuildStatefulOperator(this.currentState, this.container, new MethodOperatorGenerator.MethodOperatorBuildInfo
			{
				MethodCall = function
			}, out this.disposeTask);
		}
	}
}
