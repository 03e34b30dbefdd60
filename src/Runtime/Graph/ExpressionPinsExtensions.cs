/*
 * Turns method parameters and return values into graph pins. It builds expression trees that call
 * generic IDataPinFactory methods for types known only at runtime, then compiles and runs each
 * tree once to get the pin. An input may instead resolve to a time, object id or title expression
 * supplied by the context or the container, and then no pin is made. Defaults come first from the
 * parameter's declared default, then from the friendly default factory. Array and Spread types
 * wrap that value as a single item. Input creation returns an expression that reads the sink pin's
 * Value, which callers splice into compiled method calls.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Reflection;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public static class ExpressionPinsExtensions
    {
        /// <summary>
        /// Order matters here. A declared default wins over the factory, and the collection step
        /// runs last, replacing the found value with a one-item collection that holds it. For an
        /// array or Spread type the result is true even when no scalar default was found, because
        /// the wrapper is still built.
        /// </summary>
        public static bool TryGetDefault(this ParameterInfo parameterInfo, Type parameterType, FriendlyDefaultFactory friendlyDefaultFactory, out object defaultValue)
        {
            var foundDefault = parameterInfo.TryParameterDefaultValue(out defaultValue);
            if (!foundDefault)
                foundDefault = parameterType.TryGetFriendlyDefault(friendlyDefaultFactory, out defaultValue);
            object arrayDefault;
            if (parameterType.TrySetCollectionFirstItemDefault(friendlyDefaultFactory, defaultValue, out arrayDefault))
            {
                defaultValue = arrayDefault;
                foundDefault = true;
            }
            return foundDefault;
        }

        /// <summary>
        /// Creates a <see cref="Expression"/> from a parameter with all the attribute mode
        /// </summary>
        /// <param name="pinFactory">pinFactory to build</param>
        /// <param name="flareContext">flareContext to resolve time</param>
        /// <param name="parameterInfo">parameter to build for</param>
        /// <param name="friendlyDefaultFactory">who to try to find default value from</param>
        /// <param name="typeTransform">what to do with the parameter type, do not use unless it is the very same pin maker</param>
        /// <returns>The expression to use</returns>
        public static Expression CreateInputFromParameter(this IDataPinFactory pinFactory, IFlareContext flareContext, ParameterInfo parameterInfo, FriendlyDefaultFactory friendlyDefaultFactory, out IDataSinkPinInstance pin, Func<Type, Type> typeTransform = null)
        {
            Expression timeExpresssion;
            // Time parameters supplied by the context return before any metadata is built, so pin
            // stays null.
            if (flareContext.TryGetTimeExpression(parameterInfo, out timeExpresssion))
            {
                pin = null;
                return timeExpresssion;
            }
            INodeContainer nodeContainer;
            Expression objExpression;
            Expression titleExpression;
            // The object id and title lookups apply only when the factory is also a node
            // container. Other factories go straight to pin creation.
            if (pinFactory is INodeContainer)
            {
                nodeContainer = (INodeContainer)pinFactory;
                if (nodeContainer.TryGetObjectIdExpression(parameterInfo, out objExpression))
                {
                    pin = null;
                    return objExpression;
                }
                if (nodeContainer.TryGetTitleExpression(parameterInfo, out titleExpression))
                {
                    pin = null;
                    return titleExpression;
                }
            }
            var order = parameterInfo.GetCustomAttribute<OrderAttribute>() == null ? 0 : parameterInfo.GetCustomAttribute<OrderAttribute>().Order;
            // typeTransform changes only the pin's value type. The name, order and attributes
            // still come from parameterInfo.
            var type = typeTransform == null ? parameterInfo.ParameterType : typeTransform(parameterInfo.ParameterType);
            var pMetadata = new PropertyMetadata(parameterInfo.ParameterName(), order);
            foreach (var attribute in parameterInfo.GetCustomAttributes())
                pMetadata.SetOptionalAttribute(attribute);

            object defaultValue;
            var foundDefault = TryGetDefault(parameterInfo, type, friendlyDefaultFactory, out defaultValue);

            // Get the method to call
            var createMethodMethodIndex = foundDefault ? 1 : 2;
            // The overload is chosen by its position in the array returned by GetMethods: index 1
            // when a default exists, 2 otherwise. This relies on the order in which reflection
            // lists IDataPinFactory's methods, so adding or reordering interface members changes
            // which method is picked.
            var createMethod = typeof(IDataPinFactory).GetMethods()[createMethodMethodIndex].MakeGenericMethod(new[] { type });

            // Build expression for pin creation
            var pinContainerExpression = Expression.Constant(pinFactory);
            var createPinMetadataExpression = Expression.Constant(pMetadata);
            var evaluateParameter = Expression.Constant(parameterInfo.Member);

            // With a default, Expression.Convert unboxes or casts the boxed value to the pin type,
            // so the overload that takes a default receives a typed argument.
            var createPinMethodCall = foundDefault
                ? Expression.Call(pinContainerExpression, createMethod, createPinMetadataExpression, Expression.Convert(Expression.Constant(defaultValue), type))
                : Expression.Call(pinContainerExpression, createMethod, createPinMetadataExpression);

            // The lambda is compiled and invoked at once, which runs the generic factory call. The
            // boxed result is then cast to the sink interface.
            var dataSink = (IDataSinkPinInstance)Expression.Lambda<Func<object>>(Expression.Convert(createPinMethodCall, typeof(object))).Compile()();

            // Workaround
            if (foundDefault)
                dataSink.GetType().GetMethod("SetDefault", BindingFlags.Instance | BindingFlags.Public).Invoke(dataSink, new [] { defaultValue });

            // The caller gets the sink through pin, while the returned expression reads Value from
            // that same instance, held as a constant. A compiled call therefore sees the pin's
            // current value each time it runs.
            pin = dataSink;
            return Expression.Property(Expression.Constant(dataSink), "Value");
        }

        /// <summary>
        /// The pin is named from ReturnValueNameAttribute, or "Output" when that attribute is
        /// absent. Its order comes from OrderAttribute, or 0 when absent. The metadata takes its
        /// optional attributes from the method itself.
        /// </summary>
        public static IDataSourcePinInstance CreateReturnParameter(this IDataPinFactory container, MethodInfo methodInfo, Func<Type, Type> typeTransform = null)
        {
            var returnValueNameAttribute = methodInfo.GetCustomAttribute<ReturnValueNameAttribute>();
            var type = typeTransform == null ? methodInfo.ReturnType : typeTransform(methodInfo.ReturnType);
            var name = returnValueNameAttribute == null ? "Output" : returnValueNameAttribute.Name;
            int order;

            if (methodInfo.GetCustomAttribute<OrderAttribute>() == null)
                order = 0;
            else
                order = methodInfo.GetCustomAttribute<OrderAttribute>().Order;

            var returnParameterMetadata = new PropertyMetadata(name, order);

            foreach (var attribute in methodInfo.GetCustomAttributes())
                returnParameterMetadata.SetOptionalAttribute(attribute);

            // GetMethod by name requires CreateDataSource to have a single overload on the
            // interface. Otherwise it throws AmbiguousMatchException.
            var createMethodMethod = typeof(IDataPinFactory).GetMethod("CreateDataSource").MakeGenericMethod(type);

            var pinContainerExpression = Expression.Constant(container);
            var createPinMetadataExpression = Expression.Constant(returnParameterMetadata);

            // Get the method to call
            var createPin = Expression.Call(pinContainerExpression, createMethodMethod, createPinMetadataExpression);

            return Expression.Lambda<Func<IDataSourcePinInstance>>(Expression.Convert(createPin, typeof(IDataSourcePinInstance))).Compile()();
        }

        /// <summary>
        /// Builds a source pin with the same name, order and attribute metadata as an input would
        /// have, but without the time, id or title shortcuts.
        /// </summary>
        public static IDataSourcePinInstance CreateOutputFromParameter(this IDataPinFactory container, ParameterInfo parameterInfo, FriendlyDefaultFactory friendlyDefaultFactory, Func<Type, Type> typeTransform = null, bool applyDefault = false)
        {
            var order = parameterInfo.GetCustomAttribute<OrderAttribute>() == null ? 0 : parameterInfo.GetCustomAttribute<OrderAttribute>().Order;
            var pMetadata = new PropertyMetadata(parameterInfo.ParameterName(), order);

            foreach (var attribute in parameterInfo.GetCustomAttributes())
                pMetadata.SetOptionalAttribute(attribute);

            var type = typeTransform == null ? parameterInfo.ParameterType : typeTransform(parameterInfo.ParameterType);
            var createMethodMethod = typeof(IDataPinFactory).GetMethod("CreateDataSource").MakeGenericMethod(type);

            var pinContainerExpression = Expression.Constant(container);
            var createPinMetadataExpression = Expression.Constant(pMetadata);

            // Get the method to call
            var createPin = Expression.Call(pinContainerExpression, createMethodMethod, createPinMetadataExpression);

            var returnedSourcePin = Expression.Lambda<Func<IDataSourcePinInstance>>(Expression.Convert(createPin, typeof(IDataSourcePinInstance))).Compile()();
            // A found default is tried first, then a fresh instance from a public parameterless
            // constructor. If neither applies, RawValue is left as the factory set it.
            if (applyDefault)
            {
                object defaultValue;
                if (parameterInfo.TryGetDefault(type, friendlyDefaultFactory, out defaultValue))
                    returnedSourcePin.RawValue = defaultValue;
                else if (type.HasParameterlessConstructor())
                    returnedSourcePin.RawValue = Activator.CreateInstance(type);
            }
            return returnedSourcePin;
        }

        /// <summary>
        /// Custom outputs carry only a name and order 0, with no attribute metadata. The delegate
        /// nodes use this to publish their compiled delegate.
        /// </summary>
        public static IDataSourcePinInstance CreateCustomOutput(this IDataPinFactory container, string name, Type outputType)
        {

            var createMethodMethod = typeof(IDataPinFactory).GetMethod("CreateDataSource").MakeGenericMethod(outputType);

            var outputMetadata = new PropertyMetadata(name, 0);

            var pinContainerExpression = Expression.Constant(container);
            var createPinMetadataExpression = Expression.Constant(outputMetadata);

            // Get the method to call
            var createPin = Expression.Call(pinContainerExpression, createMethodMethod, createPinMetadataExpression);

            return Expression.Lambda<Func<IDataSourcePinInstance>>(Expression.Convert(createPin, typeof(IDataSourcePinInstance))).Compile()();
        }

        /// <summary>
        /// Wraps a scalar default into a single-item collection. When the default is null, the
        /// element type's friendly default is tried first, but its bool result is ignored, so the
        /// slot may still hold null. Any type other than Spread or array returns false, with
        /// arrayOutput set to null.
        /// </summary>
        public static bool TrySetCollectionFirstItemDefault(this Type type, FriendlyDefaultFactory friendlyDefaultFactory, object defaultValue, out object arrayOutput)
        {
            if (type.IsGenericType && typeof (Spread<>) == type.GetGenericTypeDefinition())
            {
                if (defaultValue == null)
                {
                    var genericArg = type.GetGenericArguments()[0];
                    ReflectionUtilities.TryGetFriendlyDefault(genericArg, friendlyDefaultFactory, out defaultValue);
                }
                // The Spread is created through its parameterless constructor and filled through
                // its SetScalar method, using reflection.
                var spreadValue = Activator.CreateInstance(type);
                type.GetMethod("SetScalar").Invoke(spreadValue, new object[] {defaultValue});
                arrayOutput = spreadValue;
                return true;
            }
            if (type.IsArray)
            {
                if (defaultValue == null)
                {
                    var genericArg = type.GetElementType();
                    ReflectionUtilities.TryGetFriendlyDefault(genericArg, friendlyDefaultFactory, out defaultValue);
                }
                // For example, an int[] parameter with no declared default gets the friendly int
                // default stored in a new int[1].
                var spreadValue = Array.CreateInstance(type.GetElementType(), 1);
                spreadValue.SetValue(defaultValue, 0);
                arrayOutput = spreadValue;
                return true;
            }
            arrayOutput = null;
            return false;
        }
    }
}
