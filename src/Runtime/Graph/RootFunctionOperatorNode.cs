/*
 * Wraps a method, optionally bound to a service object, as a graph node that runs the method on
 * each evaluation. SetMethod stores the method and the instance. AssignContainer then calls
 * AssignMethod, which exposes attributed members of the instance as event and data pins, builds
 * the evaluate action through MethodOperatorGenerator and registers any flow control. Evaluate
 * just runs that action, so it must not be called before AssignMethod. Dispose releases the
 * instance and the disposable returned by the generator.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Reflection;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class RootFunctionOperatorNode : IRootNodeInstance, IMethodAssigner, IDisposable
    {
        private object serviceInstance;
        protected IRootNodeContainer container;
        /// <summary>
        /// Copied into the build info inside AssignMethod, so it must be set before the container
        /// is assigned to take effect.
        /// </summary>
        public bool IgnoreFirst;
        private Action evaluateAction;
        private MethodInfo methodInfo;
        private IDisposable disposeTask;
        private MethodOperatorGenerator generator;

        public RootFunctionOperatorNode(MethodOperatorGenerator generator)
        {
            if (generator == null)
                throw new ArgumentNullException("generator");

            this.generator = generator;
        }

        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
            serviceInstance = objectInstance;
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
                // Initial creation, when a method was assigned
                AssignMethod(methodInfo);
        }

        public void AssignMethod(MethodInfo methodInfo)
        {
            // Member pins are attached only when a service instance is bound. Otherwise only the
            // operator and flow control are set up.
            if (serviceInstance != null)
            {
                var setters = serviceInstance.GetType().GetPublicInstancePropertiesWithSetter();
                // Each helper is instantiated for the property's type through MakeGenericMethod,
                // because that type is known only at runtime.
                foreach (var memberInfo in setters)
                    if (memberInfo.GetCustomAttribute<EventSinkAttribute>() != null)
                        (typeof(EventPinFactoryExtensions)).GetMethod("AttachEventSinkProperty").MakeGenericMethod(memberInfo.PropertyType).Invoke(null, new []{container.PinFactory, serviceInstance, memberInfo});
                var getters = serviceInstance.GetType().GetPublicInstancePropertiesWithGetter();
                foreach (var memberInfo in getters)
                    if (memberInfo.GetCustomAttribute<EventSourceAttribute>() != null)
                        (typeof(EventPinFactoryExtensions)).GetMethod("AttachEventSourceProperty").MakeGenericMethod(memberInfo.PropertyType).Invoke(null, new[] { container.PinFactory, serviceInstance, memberInfo });

                // The setter list is reused for data sinks, with the container passed as the pin
                // factory. TProperty is constrained to class, so a value-type property makes
                // MakeGenericMethod throw.
                foreach (var memberInfo in setters)
                    if (memberInfo.GetCustomAttribute<DataSinkAttribute>() != null)
                        (typeof(RootFunctionOperatorNode)).GetMethod("AttachDataSinkProperty").MakeGenericMethod(memberInfo.PropertyType).Invoke(null, new[] { container, serviceInstance, memberInfo });

                var fields = serviceInstance.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                foreach (var memberInfo in fields)
                    if (memberInfo.GetCustomAttribute<ReadonlyDataSourceAttribute>() != null && memberInfo.IsInitOnly)
                        (typeof(RootFunctionOperatorNode)).GetMethod("AttachDataSourceProperty").MakeGenericMethod(memberInfo.PropertyOrFieldType()).Invoke(null, new[] { container, serviceInstance, memberInfo });

                if (methodInfo.GetCustomAttribute(typeof(SelfOutputAttribute)) != null)
                {
                    var attribute = (SelfOutputAttribute)methodInfo.GetCustomAttribute(typeof(SelfOutputAttribute));
                    (typeof(RootFunctionOperatorNode)).GetMethod("AttachSelfOutput").MakeGenericMethod(serviceInstance.GetType()).Invoke(null, new[] { container, serviceInstance, attribute });
                }
            }
            // The generator returns the action that Evaluate runs, and hands back through
            // disposeTask a disposable kept for Dispose.
            evaluateAction = generator.BuildStatelessOperator(container, new MethodOperatorGenerator.MethodOperatorBuildInfo
            {
                MethodCall = methodInfo,
                IgnoreFirst = IgnoreFirst,
                ServiceInstance = serviceInstance
            }, out disposeTask);

            // The attribute is read from the field stored by SetMethod rather than from the
            // argument. The two match when AssignMethod is called from AssignContainer.
            var flowControlAttribute = this.methodInfo.GetCustomAttribute<FlowControlAttribute>();
            if (flowControlAttribute != null)
                container.AppendFlowControl(flowControlAttribute.Name, flowControlAttribute.Default, 100000);
        }

        /// <summary>
        /// Values reach the property only on connection events. Connecting copies the pin's current
        /// Value, and disconnecting writes null. The factory's pin must be a
        /// DataSinkPin&lt;TProperty&gt;, or the cast throws.
        /// </summary>
        public static void AttachDataSinkProperty<TProperty>(IDataPinFactory pinFactory, object instance, PropertyInfo propertyInfo) where TProperty : class
        {
            var setter = propertyInfo.BuildSetter<TProperty>(instance);
            var pin = pinFactory.CreateDataSink<TProperty>(propertyInfo.PropertyName());
            var actualPin = ((DataSinkPin<TProperty>)pin);
            actualPin.Connected += (s, e) => { setter(pin.Value); };
            actualPin.Disconnected += (s, e) => { setter(null); };
        }

        /// <summary>
        /// Copies the field's value into the source pin once. A readonly field cannot be reassigned
        /// after construction, so no later sync is set up.
        /// </summary>
        public static void AttachDataSourceProperty<TProperty>(IDataPinFactory pinFactory, object instance, FieldInfo memberInfo) where TProperty : class
        {
            var property = pinFactory.CreateDataSource<TProperty>(memberInfo.PropertyName());
            property.Value = (TProperty)memberInfo.GetValue(instance);
        }

        /// <summary>
        /// Exposes the service instance itself on a source pin named by the attribute.
        /// </summary>
        public static void AttachSelfOutput<TProperty>(IDataPinFactory pinFactory, object instance, SelfOutputAttribute attribute) where TProperty : class
        {
            var property = pinFactory.CreateDataSource<TProperty>(attribute.name);
            property.Value = (TProperty)instance;
        }

        /// <summary>
        /// disposeTask stays null until AssignMethod has run, hence its check.
        /// </summary>
        public void Dispose()
        {
            serviceInstance.DisposeIfNeeded();
            if (disposeTask != null)
                disposeTask.Dispose();
        }
    }
}
