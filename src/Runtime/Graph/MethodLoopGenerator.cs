/*
 * Turns a method into a compiled `Action` that calls it once per slice index, reading indexed
 * inputs from input pin spreads and writing out-parameters and return values into output spread
 * buffers. `BuildStatelessOperator` and `BuildStatefulOperator` each create a fresh
 * `MethodLoopBuildContext` and pass it to `BuildPins`, which creates pins and per-parameter
 * expressions. They then add optional post-init steps, set the per-slice call expression, and hand
 * the context to `CompleteCompilation`. On every run the compiled action asks the calling node for
 * the slice count, resizes the return and output spreads to it, caches their buffers and input
 * spreads in locals, and loops from 0 to that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Runtime.Graph
{
	public class MethodLoopGenerator
	{
		/// <summary>
		/// Used only when creating input pins in `BuildPins`.
		/// </summary>
		private readonly IFlareContext flareContext;
		/// <summary>
		/// Passed to pin creation for both input and output parameters.
		/// </summary>
		private readonly FriendlyDefaultFactory friendlyDefaultFactory;

		public MethodLoopGenerator(IFlareContext flareContext, FriendlyDefaultFactory friendlyDefaultFactory)
		{
			if (flareContext == null)
				throw new ArgumentNullException("flareContext");
			if (friendlyDefaultFactory == null)
				throw new ArgumentNullException("friendlyDefaultFactory");
			this.flareContext = flareContext;
			this.friendlyDefaultFactory = friendlyDefaultFactory;
		}

		/// <summary>
		/// Reads the method from `buildInfo`, not from `methodCall`. It fills the context lists so
		/// that index k of `inputVariables`, `inputPropertyAccess` and `inputPins` describes the
		/// same pin, and index k of `outputs`, `outputBufferPropertyAccess` and
		/// `outputBufferVariables` does likewise. It also adds exactly one entry to
		/// `functionCallArguments` per method parameter, in declaration order.
		/// </summary>
		private void BuildPins(MethodInfo methodCall, IDataPinFactory pinFactory, MethodLoopBuildContext buildContext, MethodLoopBuildInfo buildInfo)
		{
			if (buildInfo.methodCall.ReturnType != typeof(void))
			{
				// The return pin carries a `Spread<ReturnType>`, and its value is created at once
				// so later `Value.Buffer` accesses have an instance to read.
				buildContext.returnValue = pinFactory.CreateReturnParameter(buildInfo.methodCall, (t) => typeof(Spread<>).MakeGenericType(t));
				buildContext.returnValue.RawValue = Activator.CreateInstance(buildContext.returnValue.DataType);

				// Creation of spread buffers to store the return values
				buildContext.returnArrayVariable = Expression.Variable(buildInfo.methodCall.ReturnType.MakeArrayType(), "Buffer_Return");
				// The pin object is embedded as a constant, so the compiled code reads its current
				// `Value` on each run.
				var currentReturnSource = Expression.Property(Expression.Constant(buildContext.returnValue), "Value");
				buildContext.returnBufferPropertyAccess = Expression.Property(currentReturnSource, "Buffer");
				// Element `i` of the local buffer is the slot that receives the call's result in
				// each iteration.
				buildContext.returnAssignIndex = Expression.ArrayAccess(buildContext.returnArrayVariable, buildContext.iter);
			}

			foreach (var parameter in buildInfo.methodCall.GetParameters())
			{
				// Non-out parameters become inputs; out parameters become spread outputs written
				// by reference into a buffer element.
				if (!parameter.IsOut)
				{
					IDataSinkPinInstance pinSink;
					// A non-null `pinSink` means the parameter gets its own spread pin and is read
					// per slice; otherwise `inputAccess` is passed unchanged to every call.
					var inputAccess = pinFactory.CreateInputFromParameter(flareContext, parameter, friendlyDefaultFactory, out pinSink, (t) => typeof(Spread<>).MakeGenericType(t));

					//indexed input
					if (pinSink != null)
					{
						var pinAccess = Expression.Property(Expression.Constant(pinSink), "Value");
						var currentIndexedVariable = Expression.Variable(pinSink.DataType, "Spread_" + pinSink.Name);//Specific variable with the name of the pin
						// Element type is taken from the parameter type, so the local spread
						// variable is indexed with the loop counter `i` on each call.
						var setCallVar = parameter.ParameterType.SpreadGetterExpression(currentIndexedVariable, buildContext.iter);//Index access of the variable

						buildContext.inputVariables.Add(currentIndexedVariable);
						buildContext.inputPropertyAccess.Add(pinAccess);
						buildContext.inputPins.Add(pinSink);
						buildContext.functionCallArguments.Add(setCallVar);//Directly adding to the list of arguments for the method that we will call
					}
					else//Simple input, no indexation required

						buildContext.functionCallArguments.Add(inputAccess);//Directly adding to the list of arguments for the method that we will call
				}
				else
				{
					// The out parameter type is by-ref, so `GetElementType` strips the reference
					// to get the spread element type, e.g. an `out float` becomes `Spread<float>`.
					var pinSource = pinFactory.CreateOutputFromParameter(parameter, friendlyDefaultFactory, (t) => typeof(Spread<>).MakeGenericType(t.GetElementType()), false);
					pinSource.RawValue = Activator.CreateInstance(pinSource.DataType);
					var buffer = Expression.Property(Expression.Property(Expression.Constant(pinSource), "Value"), "Buffer");
					var outputVariable = Expression.Variable(parameter.ParameterType.GetElementType().MakeArrayType(), "Buffer_" + pinSource.Name);//Specific variable with the name of the pin
					// Passing an array element as the out argument lets the method write straight
					// into the output buffer at slot `i`.
					var setCallVar = Expression.ArrayAccess(outputVariable, buildContext.iter);//Index access of the variable

					buildContext.outputs.Add(pinSource);
					buildContext.outputBufferPropertyAccess.Add(buffer);
					buildContext.outputBufferVariables.Add(outputVariable);
					buildContext.functionCallArguments.Add(setCallVar);
				}
			}
		}

		/// <summary>
		/// True only when the method has `DisposableAttribute`, returns a value, and the return
		/// spread's element type implements `IDisposable`; void methods and non-disposable returns
		/// give false and a null `disposeTask`.
		/// </summary>
		private bool RequireDisposable(MethodInfo methodCall, MethodLoopBuildContext buildContext, out IDisposable disposeTask)
		{
			disposeTask = null;

			if (methodCall.GetCustomAttribute<DisposableAttribute>() != null && buildContext.returnValue != null && typeof(IDisposable).IsAssignableFrom(buildContext.returnValue.DataType.GetGenericArguments()[0]))
			{
				var elementType = buildContext.returnValue.DataType.GetGenericArguments()[0];
				var spreadInstance = buildContext.returnValue;
				disposeTask = (IDisposable)Activator.CreateInstance(typeof(Disposable<>).MakeGenericType(elementType), spreadInstance.RawValue);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Yields 0 if any input has no slice count or an empty one, otherwise the largest count
		/// with a floor of 1. For example, counts 3, 1, 5 give 5; counts 3, 0 give 0; no inputs
		/// give 1.
		/// </summary>
		private int CalculateSpreadMax(List<IDataSinkPinInstance> inputPinsArray)
		{
			var spMax = 1;

			for (int i = 0; i < inputPinsArray.Count; i++)
			{
				// A null `RawValue` casts to null and returns 0; a non-null value that is not
				// `ISliceCount` throws.
				var sliceCount = (ISliceCount)inputPinsArray[i].RawValue;

				// We don't process if there is nothing to execute
				if (sliceCount == null || sliceCount.SliceCount == 0)
					return 0;
				spMax = Math.Max(spMax, sliceCount.SliceCount);
			}
			return spMax;
		}

		/// <summary>
		/// Adapts the return spread to `IDisposable` so callers and the compiled loop can dispose
		/// its items through one object.
		/// </summary>
		private class Disposable<T> : IDisposable
			where T : IDisposable
		{
			private readonly Spread<T> spread;

			public Disposable(object spread)
			{
				this.spread = (Spread<T>)spread;
			}

			public void Dispose()
			{
				spread.DisposeAllSpreadItems();
			}
		}

		/// <summary>
		/// Assembles the per-run body in this order: compute the slice count, resize and cache the
		/// return buffer, load input spreads, resize and cache output buffers, run post-init steps,
		/// then loop. Each buffer is read after `SetSliceCount`, so the cached array comes from the
		/// spread in its resized state.
		/// </summary>
		private Action CompleteCompilation(MethodLoopBuildInfo buildInfo, MethodLoopBuildContext buildContext)
		{
			var decls = new List<ParameterExpression>();

			// Parameter declarations and variables
			decls.AddRange(buildContext.outputBufferVariables);
			decls.ConcatNotNull(new[] { buildContext.spMax, buildContext.iter, buildContext.returnArrayVariable }).ToArray();
			decls.AddRange(buildContext.inputVariables);

			// `spreadMaxCall` must be a parameterless instance method on `callingNode` returning
			// `int`; it is re-evaluated at the start of every run.
			var calcExp = Expression.Call(Expression.Constant(buildInfo.callingNode), buildInfo.spreadMaxCall);
			var inputSliceCountExpressions = new List<Expression>();
			for (int i = 0; i < buildContext.inputPins.Count; i++)
			{
				inputSliceCountExpressions.Add(buildContext.inputPins[i].SliceCountPropertyExpression());
			}

			// CREATION OF OUTPUT BUFFERS
			var calcAssignExp = Expression.Assign(buildContext.spMax, calcExp);

			var loopInitScopeExpressions = new List<Expression>();

			if (buildContext.returnValue != null)
			{
				// RETURN BUFFER CONFIG
				loopInitScopeExpressions.Add(buildContext.returnValue.SetSliceCountExpression(buildContext.spMax));
				// `returnBufferPropertyAccess` resolves to `returnValue.Value.Buffer`, the array
				// whose slot `i` receives each result.
				var getReturnBuffer = Expression.Assign(buildContext.returnArrayVariable, buildContext.returnBufferPropertyAccess);
				loopInitScopeExpressions.Add(getReturnBuffer);
			}

			// INPUT SETUP
			for (int i = 0; i < buildContext.inputVariables.Count; i++)
			{
				// Pairs by index rely on `BuildPins` adding `inputVariables` and
				// `inputPropertyAccess` together.
				var getInput = Expression.Assign(buildContext.inputVariables[i], buildContext.inputPropertyAccess[i]);
				loopInitScopeExpressions.Add(getInput);
			}

			// OUTPUT BUFFER CONFIG
			for (int i = 0; i < buildContext.outputs.Count; i++)
			{
				// Each output spread is resized to the run's slice count before its buffer is
				// cached.
				var configBuffer = buildContext.outputs[i].SetSliceCountExpression(buildContext.spMax);

				loopInitScopeExpressions.Add(configBuffer);
				var getOutput = Expression.Assign(buildContext.outputBufferVariables[i], buildContext.outputBufferPropertyAccess[i]);
				loopInitScopeExpressions.Add(getOutput);
			}
			// Post-init steps (disposal of previous return items, state resizing) run after all
			// spreads are resized and before the first call.
			loopInitScopeExpressions.AddRange(buildContext.postInitExpressions);

			// For non-void methods the call is wrapped so its result is stored in
			// `Buffer_Return[i]`.
			if (buildContext.returnValue != null)
				buildContext.methodCallExpression = Expression.Assign(buildContext.returnAssignIndex, buildContext.methodCallExpression);

			// LOOP BODY
			var loopScope = Expression.Block(buildContext.methodCallExpression, Expression.PostIncrementAssign(buildContext.iter));

			// Target of the break taken once `i` reaches `spreadMax`; with `spreadMax` of 0 the
			// body never runs.
			var braek = Expression.Label();

			// Compiles the lambda immediately; pins, state and service instance are captured as
			// constants, so the returned `Action` stays bound to them.
			return Expression.Lambda<Action>(
				Expression.Block(decls,
				calcAssignExp,
				Expression.Block(loopInitScopeExpressions),
				Expression.Assign(buildContext.iter, Expression.Constant(0)),
				Expression.Loop(
					Expression.IfThenElse(
						Expression.LessThan(buildContext.iter, buildContext.spMax),
						Expression.Block(loopScope),
						Expression.Break(braek)
					)
				),
				Expression.Label(braek)//This is the exit for the potential break from the main loop
			)).Compile();
		}

		/// <summary>
		/// Supplies the calling node, the method to loop over, and, for stateful operators, the
		/// state spread and its resize method.
		/// </summary>
		public class MethodLoopBuildInfo
		{
			public object callingNode;
			public MethodInfo spreadMaxCall;

			public MethodInfo methodCall;
			/// <summary>
			/// When null, `BuildStatelessOperator` calls `methodCall` as a static method.
			/// </summary>
			public object ServiceInstance;

			//Stateful operators only
			public Type stateType;
			/// <summary>
			/// Indexed as a `Spread` of `stateType`; each slice's state object is the call target
			/// for that iteration.
			/// </summary>
			public object stateArray;
			/// <summary>
			/// Static method called each run with `stateArray`, the slice count and, if set,
			/// `resizeStateArgument`.
			/// </summary>
			public MethodInfo resizeStateMethod;
			public object resizeStateArgument;
		}

		public sealed class MethodLoopBuildResult
		{
			public IDataSinkPinInstance[] InputPins;
			public IDataSourcePinInstance[] OutputPins;
			public IDataSourcePinInstance ReturnPin;
		}

		/// <summary>
		/// Mutable scratch state shared by `BuildPins`, `RequireDisposable` and
		/// `CompleteCompilation` for a single build.
		/// </summary>
		private class MethodLoopBuildContext
		{
			public IDataSourcePinInstance returnValue;
			public ParameterExpression returnArrayVariable;
			public Expression returnAssignIndex;
			public Expression returnBufferPropertyAccess;

			public Expression methodCallExpression;
			/// <summary>
			/// `iter` and `spMax` are the single loop counter and bound referenced by every indexed
			/// expression in the build.
			/// </summary>
			public ParameterExpression iter = Expression.Variable(typeof(int), "i");
			public ParameterExpression spMax = Expression.Variable(typeof(int), "spreadMax");

			public List<IDataSinkPinInstance> inputPins = new List<IDataSinkPinInstance>();
			public List<IDataSourcePinInstance> outputs = new List<IDataSourcePinInstance>();

			public List<Expression> inputPropertyAccess = new List<Expression>();
			public List<ParameterExpression> inputVariables = new List<ParameterExpression>();

			public List<Expression> outputBufferPropertyAccess = new List<Expression>();
			public List<ParameterExpression> outputBufferVariables = new List<ParameterExpression>();

			public List<Expression> functionCallArguments = new List<Expression>();

			public List<Expression> postInitExpressions = new List<Expression>();
		}


		/// <summary>
		/// Builds a loop that calls `methodCall` statically, or on `ServiceInstance` when one is
		/// given. It returns the created pins in `buildResult` and the disposal handle, null unless
		/// `RequireDisposable` matched, in `disposeTask`.
		/// </summary>
		public Action BuildStatelessOperator(IDataPinFactory pinFactory, MethodLoopBuildInfo buildInfo, out MethodLoopBuildResult buildResult, out IDisposable disposeTask)
		{
			var buildContext = new MethodLoopBuildContext();

			BuildPins(buildInfo.methodCall, pinFactory, buildContext, buildInfo);

			// Adds disposal of the return spread's items to each run, after the return spread is
			// resized.
			if (RequireDisposable(buildInfo.methodCall, buildContext, out disposeTask))
				buildContext.postInitExpressions.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", new Type[0]));

			if (buildInfo.ServiceInstance == null)
				buildContext.methodCallExpression = Expression.Call(buildInfo.methodCall, buildContext.functionCallArguments.ToArray());
			else
				buildContext.methodCallExpression = Expression.Call(Expression.Constant(buildInfo.ServiceInstance), buildInfo.methodCall, buildContext.functionCallArguments.ToArray());

			var methodLoop = CompleteCompilation(buildInfo, buildContext);

			buildResult = new MethodLoopBuildResult()
			{
				InputPins = buildContext.inputPins.ToArray(),
				OutputPins = buildContext.outputs.ToArray(),
				ReturnPin = buildContext.returnValue
			};

			return methodLoop;
		}

		/// <summary>
		/// Like the stateless build, but each slice calls `methodCall` on its own state object. The
		/// state spread is resized to the slice count every run, after any return-item disposal.
		/// </summary>
		public Action BuildStatefulOperator(IDataPinFactory pinFactory, MethodLoopBuildInfo buildInfo, out MethodLoopBuildResult buildResult, out IDisposable disposeTask)
		{
			var buildContext = new MethodLoopBuildContext();

			BuildPins(buildInfo.methodCall, pinFactory, buildContext, buildInfo);

			if (RequireDisposable(buildInfo.methodCall, buildContext, out disposeTask))
				buildContext.postInitExpressions.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", new Type[0]));

			// The target is `stateArray[i]`, so slice `i` always uses the state object at the same
			// index.
			buildContext.methodCallExpression = Expression.Call(buildInfo.stateType.SpreadGetterExpression(Expression.Constant(buildInfo.stateArray), buildContext.iter), buildInfo.methodCall, buildContext.functionCallArguments.ToArray());
			// The resize call takes two or three arguments depending on whether
			// `resizeStateArgument` is set.
			if (buildInfo.resizeStateArgument != null)
				buildContext.postInitExpressions.Add(Expression.Call(buildInfo.resizeStateMethod, Expression.Constant(buildInfo.stateArray), buildContext.spMax, Expression.Constant(buildInfo.resizeStateArgument)));
			else
				buildContext.postInitExpressions.Add(Expression.Call(buildInfo.resizeStateMethod, Expression.Constant(buildInfo.stateArray), buildContext.spMax));

			var methodLoop = CompleteCompilation(buildInfo, buildContext);

			buildResult = new MethodLoopBuildResult()
			{
				InputPins = buildContext.inputPins.ToArray(),
				OutputPins = buildContext.outputs.ToArray(),
				ReturnPin = buildContext.returnValue
			};

			return methodLoop;

		}

		/// <summary>
		/// Creates a MethodLoop generic loop
		/// </summary>
		public Expression BuildLoop(Expression initExpression, Expression loopBlockExpression, Expression iterExpression, Expression maxExpression)
		{
			// `iterExpression` must be assignable because the body post-increments it; the loop
			// exits when it is no longer less than `maxExpression`.
			var loopScope = Expression.Block(loopBlockExpression, Expression.PostIncrementAssign(iterExpression));
			var braek = Expression.Label();

			return Expression.Block(
				initExpression,
				Expression.Assign(iterExpression, Expression.Constant(0)),
				Expression.Loop(
					Expression.IfThenElse(
						Expression.LessThan(iterExpression, maxExpression),
						Expression.Block(loopScope),
						Expression.Break(braek)
					)
				),
				Expression.Label(braek)//This is the exit for the potential break from the main loop
			);
		}
	}
}
