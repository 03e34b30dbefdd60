using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Converts methods (static or instance) to nodes
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MethodOperatorGenerator
    {
        /// <summary>
        /// Composition elements for creating an IDataSinkPinInstance or IDataSourcePinInstance object from parameter information.
        /// </summary>
        private class MethodOperatorBuildContext
        {
            /// <summary>
            /// Pin for storing the result value of the return parameter.
            /// </summary>
            public IDataSourcePinInstance returnValue;
            /// <summary>
            /// Expression for retrieving input values from input pins.
            /// </summary>
            public List<Expression> inputs = new List<Expression>();
            /// <summary>
            /// List of data sink pins.
            /// </summary>
            public List<IDataSinkPinInstance> inputPins = new List<IDataSinkPinInstance>();
            /// <summary>
            /// List of data source pins.
            /// </summary>
            public List<IDataSourcePinInstance> outputs = new List<IDataSourcePinInstance>();
            /// <summary>
            /// The arguments required to generate the method call.
            /// </summary>
            public List<Expression> functionCallArguments = new List<Expression>();
            /// <summary>
            /// Composition elements for setting the "out" parameters of a method to the "Value" property of the IDataSourcePinInstance object.
            /// </summary>
            public List<ParameterExpression> outs = new List<ParameterExpression>();
            /// <summary>
            /// Composition of expressions for setting the "out" parameters of the method to the "Value" property of the IDataSourcePinInstance object
            /// </summary>
            public List<Expression> oAssign = new List<Expression>();
        }
        /// <summary>
        /// Composition element required to build the method.
        /// </summary>
        public class MethodOperatorBuildInfo
        {
            /// <summary>
            /// Method information for generating the expression
            /// </summary>
            public MethodInfo MethodCall;
            /// <summary>
            /// Invocation operation instance for instance methods
            /// </summary>
            public object ServiceInstance;
            /// <summary>
            /// Skip the first parameter of the method when creating pins.
            /// </summary>
            public bool IgnoreFirst;
        }
        /// <summary>
        /// Both dependencies are required; the constructor rejects null for either, so every later
        /// use can assume they are set.
        /// </summary>
        private readonly IFlareContext flareContext;
        private readonly FriendlyDefaultFactory friendlyDefaultFactory;

        public MethodOperatorGenerator(IFlareContext flareContext, FriendlyDefaultFactory friendlyDefaultFactory)
        {
            if (flareContext == null)
            {
                throw new ArgumentNullException(nameof(flareContext));
            }
            if (friendlyDefaultFactory == null)
            {
                throw new ArgumentNullException(nameof(friendlyDefaultFactory));
            }
            this.flareContext = flareContext;
            this.friendlyDefaultFactory = friendlyDefaultFactory;
        }
        /// <summary>
        /// Create pins and parameter expressions required for operator execution.
        /// </summary>
        /// <param name="pinFactory">Pin factory to be used to create pins.</param>
        /// <param name="buildContext">Composition element required for pin creation</param>
        /// <param name="buildInfo">Operator structure element</param>
        private void BuildPins(IDataPinFactory pinFactory, MethodOperatorBuildContext buildContext, MethodOperatorBuildInfo buildInfo)
        {
            // Tracks whether the current parameter is the first one. It is cleared after every
            // parameter, even skipped ones, so IgnoreFirst drops exactly one parameter.
            bool first = true;
            // Generate input and output pins.
            foreach (ParameterInfo param in buildInfo.MethodCall.GetParameters())
            {
                // If "Ignore First" is true, skip the first data.
                if (!first || !buildInfo.IgnoreFirst)
                {
                    // If this parameter is an "out" parameter
                    if (param.IsOut)
                    {
                        // Create and register a pin from the parameter.
                        IDataSourcePinInstance pin =
                            pinFactory.CreateOutputFromParameter(
                                param,
                                friendlyDefaultFactory,
                                (t) => { return t.GetElementType(); });
                        // Create a parameter expression (for method invocation).
                        ParameterExpression output = Expression.Variable(pin.DataType);
                        // Register the pin and expression for output.
                        buildContext.outputs.Add(pin);
                        // outs and outputs are appended together and in the same order.
                        // CompleteCompilation pairs them by index, so they must never be added to
                        // separately.
                        buildContext.outs.Add(output);
                        // The variable is passed in the argument slot, so the method writes into
                        // it and the value is copied to the pin after the call.
                        buildContext.functionCallArguments.Add(output);
                    }
                    // If this parameter is a "ref" parameter
                    else if (param.ParameterType.IsByRef)
                    {
                        // If the read-only "ref" parameter
                        if (ReflectionUtilities.IsInputRefParameter(param))
                        {
                            // Create and register a "ref" pin from the parameter.
                            IDataSinkPinInstance ip;
                            // A read-only ref parameter is treated as a plain input. The element
                            // type of the by-ref type gives the pin's data type, for example ref
                            // int maps to an int pin.
                            Expression oexp =
                                pinFactory.CreateInputFromParameter(
                                    flareContext, param,
                                    friendlyDefaultFactory,
                                    out ip, (t) => { return t.GetElementType(); });
                            // Register the pin and expression for input
                            buildContext.inputPins.Add(ip);
                            // inputs and inputPins are kept separately. Only inputPins feed the
                            // change check, so pins that are not in this list never trigger an
                            // IfAnyChanged run.
                            buildContext.inputs.Add(oexp);
                            buildContext.functionCallArguments.Add(oexp);
                        }
                        else
                        {
                            // Create and register a "ref" pin from the parameter
                            IDataSourcePinInstance pin =
                                pinFactory.CreateOutputFromParameter(
                                    param,
                                    friendlyDefaultFactory,
                                    (t) => { return t.GetElementType(); }, true);
                            // Create a parameter expression (for method invocation).
                            ParameterExpression output = Expression.Variable(pin.DataType);
                            // Register the pin and expression for output
                            buildContext.outputs.Add(pin);
                            // A writable ref parameter becomes an output pin. Its variable is
                            // seeded from the pin's current Value before the call, so the method
                            // sees the previous result.
                            buildContext.outs.Add(output);
                            buildContext.functionCallArguments.Add(output);
                            // Generate an expression that initializes the variable passed by reference from the "Value" property of the pin.
                            buildContext.oAssign.Add(Expression.Assign(output, Expression.Property(Expression.Constant(pin), "Value")));
                        }
                    }
                    // If this parameter is an input parameter
                    else if (!param.IsOut)
                    {
                        // If the parameter is "IReadOnlyList<T> with DataCollectorAttribute defined"
                        if (param.ParameterType.IsGenericType
                            && typeof(IReadOnlyList<>) == param.ParameterType.GetGenericTypeDefinition()
                            && param.GetCustomAttribute<DataCollectorAttribute>() != null)
                        {
                            // Obtain the T type of IReadOnlyList<T>
                            Type genericArgument = param.ParameterType.GetGenericArguments()[0];
                            // DataCollector<T> type construction
                            Type dataCollectorInterface = typeof(IDataCollector<>).MakeGenericType(genericArgument);
                            // Try to get a friendly default value
                            ExpressionPinsExtensions.TryGetDefault(param, genericArgument, friendlyDefaultFactory, out object friendlyValue);
                            // Receive IDataCollector<T> with IDataPinFactory.CreateDataSinkCollector<T> and read its "Value" property
                            Expression expression =
                                Expression.Property(
                                    Expression.Constant(
                                        typeof(IDataPinFactory).GetMethods().Where(v => v.Name == "CreateDataSinkCollector").First().
                                        MakeGenericMethod(genericArgument).Invoke(
                                            pinFactory,
                                            new object[] { new PropertyMetadata(param.ParameterName(), param.ParameterOrder()) })), "Value");
                            // register the expression
                            buildContext.inputs.Add(expression);
                            // The collector is created once, when the node is built. The
                            // expression reads its Value on every run, so the method receives the
                            // items collected at that time.
                            buildContext.functionCallArguments.Add(expression);
                        }
                        // If the parameter is "params T[]"
                        else if (param.ParameterType.IsArray && param.GetCustomAttributes<ParamArrayAttribute>().Any())
                        {
                            // Obtain the type of elements that make up the general type array T of the "params T[]" parameter
                            Type genericArgument = param.ParameterType.GetElementType();
                            // Get the DataSinkInputGroup<T> type
                            Type DataSinkInputGroup = typeof(DataSinkInputGroup<>).MakeGenericType(genericArgument);
                            // Try to get a friendly default value
                            ExpressionPinsExtensions.TryGetDefault(param, genericArgument, friendlyDefaultFactory, out object friendlyValue);
                            // Create a DataSinkInputGroup<T> instance and receive the array required to build the method with the get_Value method
                            var iDataPinFactory = (INodeContainer)pinFactory;
                            // The DataSinkInputGroup instance is created here and embedded as a
                            // constant. Its Value property is read on every execution to build the
                            // params array.
                            Expression expression =
                                Expression.Property(
                                    Expression.Constant(
                                        Activator.CreateInstance(
                                            DataSinkInputGroup, new object[] { (INodeContainer)pinFactory, pinFactory, friendlyValue, param.ParameterName() })), "Value");
                            // register the return expression
                            buildContext.inputs.Add(expression);
                            // This expression is not added to inputPins, so a change in the group
                            // alone does not trigger an IfAnyChanged run.
                            buildContext.functionCallArguments.Add(expression);
                        }
                        else
                        {
                            // Generate "IDataSinkPinInstance" and generate an object that retrieves the "Value" property of the pin for method calls.
                            Expression oexp = pinFactory.CreateInputFromParameter(
                                flareContext,
                                param,
                                friendlyDefaultFactory, out IDataSinkPinInstance ip);
                            // register the inner and return expressions
                            buildContext.inputPins.Add(ip);
                            // Parameters that are not by-ref and not special become ordinary input
                            // pins. They are also the pins that the change check looks at.
                            buildContext.inputs.Add(oexp);
                            buildContext.functionCallArguments.Add(oexp);
                        }
                    }
                }
                // first is cleared for every parameter, so even when IgnoreFirst skips the first
                // parameter, all later parameters are processed.
                first = false;
            }

            // Create a return value pin (if the return value is not void)
            if (buildInfo.MethodCall.ReturnType != typeof(void))
            {
                // Create a return parameter pin.
                buildContext.returnValue =
                    pinFactory.CreateReturnParameter(buildInfo.MethodCall);
            }
        }
        /// <summary>
        /// Create an expression to call the "Value" property of the pin receiving the result value
        /// </summary>
        /// <param name="buildInfo">Operator structure element</param>
        /// <param name="buildContext">IDataSinkPinInstance or IDataSourcePinInstance object creation composition element</param>
        /// <param name="callExpression">Method invocation expression</param>
        /// <returns>Generated lambda expression (operator execution expression)</returns>
        private Action CompleteCompilation(MethodOperatorBuildInfo buildInfo, MethodOperatorBuildContext buildContext, Expression callExpression)
        {
            // If the method invocation expression is not void
            if (buildContext.returnValue != null)
            {
                // Convert the result value to object type
                UnaryExpression convert = Expression.Convert(callExpression, typeof(object));
                // Create an operation to set IDataSourcePinInstance's "RawValue"
                BinaryExpression oex =
                    Expression.Assign(
                        Expression.PropertyOrField(
                            Expression.Constant(buildContext.returnValue), "RawValue"), convert);
                // The ref seed assignments are already at the front of oAssign, so they run before
                // the call. The call result is boxed and stored on the return pin.
                buildContext.oAssign.Add(oex);
            }
            else
            {
                // Register method call expressions
                buildContext.oAssign.Add(callExpression);
            }
            // Generate expressions that copy the "out" and "ref" variables to the "RawValue" property of their output pins
            for (var i = 0; i < buildContext.outs.Count; i++)
            {
                // The copy-back steps are appended after the call, so each pin receives the value
                // that the method wrote into its variable.
                MemberExpression oReturnExpression = Expression.PropertyOrField(Expression.Constant(buildContext.outputs[i]), "RawValue");
                UnaryExpression lrs1 = Expression.Convert(buildContext.outs[i], typeof(object));
                BinaryExpression oex1 = Expression.Assign(oReturnExpression, lrs1);
                buildContext.oAssign.Add(oex1);
            }
            // Build the method execution expression
            Expression block = Expression.Block(buildContext.outs.ToArray(), buildContext.oAssign.ToArray());
            // Determine if the "IfAnyChanged" attribute is specified
            bool isFunctionExecRequired = buildInfo.MethodCall.GetCustomAttribute<IfAnyChangedAttribute>() != null;
            // When IfAnyChanged is present, the whole block, including the ref seeds and the
            // copy-back, is skipped on runs where no input pin has changed.
            if (isFunctionExecRequired)
            {
                // Wrap the execution expression and call it only if an input value has changed.
                block = PinsExpressionExtensions.WrapIfAnyChanged(
                    buildContext.inputPins.Select(ip => (IChangedChecker)ip).ToArray(),
                    block);
            }
            // Compile and return the generated expression.
            return Expression.Lambda<Action>(block).Compile();
        }
        /// <summary>
        /// Determines whether this method call needs to be disposed.
        /// </summary>
        /// <param name="methodCall">Method information that represents the DisposableAttribute attribute</param>
        /// <param name="buildContext">Target pin for dispose target checking</param>
        /// <param name="disposeTask">If the method call requires dispose, it stores the generated dispose instance. Otherwise it stores null.</param>
        /// <returns>Returns "true" if the method call requires a dispose and dispose is enabled, otherwise returns "false".</returns>
        private static bool RequireDisposable(MethodInfo methodCall, MethodOperatorBuildContext buildContext, out IDisposable disposeTask)
        {
            // disposeTask stays null unless the method has the attribute, returns a value, and
            // that value's type implements IDisposable.
            disposeTask = null;
            if (methodCall.GetCustomAttribute<DisposableAttribute>() != null
                && buildContext.returnValue != null
                && typeof(IDisposable).IsAssignableFrom(buildContext.returnValue.DataType))
            {
                var sourcePin = buildContext.returnValue;
                // This disposes whatever value the return pin holds at that moment. A null value
                // is skipped, so the first run does not throw.
                disposeTask = new DelegateDisposable(() =>
                {
                    if (sourcePin.RawValue != null)
                    {
                        ((IDisposable)sourcePin.RawValue).Dispose();
                    }
                });
                // The caller adds this dispose call to oAssign before the method call, so the
                // previous result is disposed before a new one is stored.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Construct a stateless operator that does not have a state across multiple executions.
        /// </summary>
        /// <param name="pinFactory">Pin factory to be used to create pins.</param>
        /// <param name="buildInfo">Detailed information for building the operator</param>
        /// <param name="disposeTask">If the method call requires dispose, it stores the generated dispose instance. Otherwise it stores null.</param>
        /// <returns>Generated Action instance</returns>
        /// <seealso cref="SeldaVik.Core.IChangedChecker"/>
        public Action BuildStatelessOperator(IDataPinFactory pinFactory, MethodOperatorBuildInfo buildInfo, out IDisposable disposeTask)
        {
            // Creating a pin instance and execution expression composition element
            MethodOperatorBuildContext buildContext = new MethodOperatorBuildContext();
            // BuildPins must run first. RequireDisposable and the call expression depend on
            // returnValue and on the argument lists it fills in.
            BuildPins(pinFactory, buildContext, buildInfo);

            // Register the Dispose method call if dispose is required.
            if (RequireDisposable(buildInfo.MethodCall, buildContext, out disposeTask))
            {
                // This is added before CompleteCompilation appends the call, so in the block the
                // old return value is disposed first and then replaced.
                buildContext.oAssign.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", new Type[0]));
            }
            // Build an execution expression.
            MethodCallExpression callExpression;
            // A null ServiceInstance means the method is treated as static. An instance method
            // with no target would fail when Expression.Call builds the expression.
            if (buildInfo.ServiceInstance == null)
            {
                // Create an execution expression for a static method call with the generated inputs.
                callExpression =
                    Expression.Call(
                        buildInfo.MethodCall,
                        buildContext.functionCallArguments.ToArray());
            }
            else
            {
                // Create an execution expression of an instance method call with the generated inputs.
                callExpression =
                    Expression.Call(
                        Expression.Constant(buildInfo.ServiceInstance),
                        buildInfo.MethodCall,
                        buildContext.functionCallArguments.ToArray());
            }
            // The pins are created and their constants embedded in the delegate. Each call to this
            // method produces its own independent set of pins.
            Expression expression = callExpression;
            // Returns the compilation result of the generated expression.
            return CompleteCompilation(buildInfo, buildContext, expression);
        }
        /// <summary>
        /// Build an instance operator that retains state over multiple executions
        /// </summary>
        /// <param name="instance">Instance to run the operator associated with the method</param>
        /// <param name="pinFactory">Pin factory to be used to create pins.</param>
        /// <param name="buildInfo">Detailed information for building the operator</param>
        /// <param name="disposeTask">If the method call requires dispose, it stores the generated dispose instance. Otherwise it stores null.</param>
        /// <returns>Generated Action instance</returns>
        /// <seealso cref="SeldaVik.Core.IChangedChecker"/>
        public Action BuildStatefulOperator(object instance, IDataPinFactory pinFactory, MethodOperatorBuildInfo buildInfo, out IDisposable disposeTask)
        {
            // Creating a pin instance and execution expression composition element
            MethodOperatorBuildContext buildContext = new MethodOperatorBuildContext();
            BuildPins(pinFactory, buildContext, buildInfo);

            // Register the Dispose method call if dispose is required.
            if (RequireDisposable(buildInfo.MethodCall, buildContext, out disposeTask))
            {
                // As in the stateless case, disposing the previous result comes before the call in
                // the generated block.
                buildContext.oAssign.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", new Type[0]));
            }
            // Create an execution expression of the instance method call with the generated input pin.
            MethodCallExpression callExpression =
                Expression.Call(
                    Expression.Constant(instance),
                    buildInfo.MethodCall,
                    buildContext.functionCallArguments.ToArray());
            // Returns the compilation result of the expression.
            return CompleteCompilation(buildInfo, buildContext, callExpression);
        }
    }
}
