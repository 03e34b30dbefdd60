using SeldaVik.Core;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Reflection;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public static class EventPinFactoryExtensions
    {
        /// <summary>
        /// Creates an EventSink, assuming the given reflected property is a get/set pair for a given instance,
        /// assigns the setter of the property to the OnConnect and OnDisconnect event.
        /// The name of the eventpin is the name of the property.
        /// Property should be public.
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="pinFactory"></param>
        /// <param name="instance"></param>
        /// <param name="propertyInfo"></param>
        public static void AttachEventSinkProperty<TProperty>(this IEventPinFactory pinFactory, object instance, PropertyInfo propertyInfo) where TProperty : class
        {
            // The setter is bound to this instance once. Connecting writes the connected value
            // into the property, and disconnecting writes null, which is why TProperty must be a
            // reference type.
            var setter = propertyInfo.BuildSetter<TProperty>(instance);
            var sink = pinFactory.CreateEventSink<TProperty>(propertyInfo.PropertyName());
            sink.OnConnect += prop => { setter(prop); };
            sink.OnDisconnect += prop => { setter(null); };
        }

        /// <summary>
        /// Creates an EventSource, attaches the reflected property
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="pinFactory"></param>
        /// <param name="instance"></param>
        /// <param name="propertyInfo"></param>
        public static void AttachEventSourceProperty<TProperty>(this IEventPinFactory pinFactory, object instance, PropertyInfo propertyInfo) where TProperty : class
        {
            // The getter is read once, at creation, so later changes to the property are not
            // pushed to the source.
            Func<TProperty> getter = propertyInfo.BuildGetter<TProperty>(instance);
            pinFactory.CreateEventSource<TProperty>(propertyInfo.PropertyName()).SetRawState(getter());
        }
    }
}
