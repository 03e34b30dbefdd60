/*
 * Wraps one root-patch node and serves as its pin factory and flow-control gate. Data and event
 * pin requests go to the IRootPatchPinFactory held as pinFactory, and pin deletion goes there too.
 * CreateNodeInstance builds the node through its metadata's NodeBuilder and links the instance
 * back to this container. An optional boolean sink, added through AppendFlowControl, decides
 * IsFlowControlEnabled.
 */
using System;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// A RootNodeContainer holds a node of a root patch.
    /// </summary>
    [ComVisible(false)]
    public class RootNodeContainer:AbstractNodeContainer<IRootPatchPinFactory>, IRootNodeContainer, IDataPinFactory, IEventPinFactory, IFlowControl
    {
       
        #region IFlowControl Members

        /// <summary>
        /// Null until AppendFlowControl is called, and then flow is treated as enabled.
        /// </summary>
        private IDataSink<bool> flowControl;

        public bool IsFlowControlEnabled
        {
            get {
                // With no flow-control sink, the result is true. Otherwise the sink's current
                // value is returned as is.
                if (flowControl == null)
                    return true;
                else
                    return flowControl.Value;
            }
        }

        /// <summary>
        /// Returns null when no flow control pin exists.
        /// </summary>
        public object syncObject
        {
            get { return flowControl; }
        }

        #endregion

        public IDataSink<T> CreateDataSink<T>(Runtime.Graph.PropertyMetadata metadata, T defaultvalue)
        {
            // The default is applied only to a newly built pin. During a factory bulk update, a
            // reused sink of the same name keeps its earlier default.
            return pinFactory.CreateDataSinkWithDefault<T>(metadata, defaultvalue);
        }
        public IDataSink<T> CreateDataSink<T>(Runtime.Graph.PropertyMetadata metadata)
        {
            return pinFactory.CreateDataSink<T>(metadata);
        }



        public IDataSource<T> CreateDataSource<T>(Runtime.Graph.PropertyMetadata metadata)
        {
            return pinFactory.CreateDataSource<T>(metadata);
        }

        public SeldaVik.Core.IDataCollector<T> CreateDataSinkCollector<T>(Runtime.Graph.PropertyMetadata metadata)
        {
            // The factory never reuses a collector, even during a bulk update. Each call adds a
            // pin, and its name gets a number suffix if an input already uses that name.
            return pinFactory.CreateSinkCollector<T>(metadata);
        }

        public Runtime.Graph.IRootPatchPinFactory PinFactory
        {
            get { return pinFactory; }
        }

        public void DeletePin(IPinInstance pin)
        {
            pinFactory.DeletePin(pin);
        }

        public void Delete(object obj)
        {
            // A non-pin object throws InvalidCastException. An instance the factory does not own
            // leaves its lists and the node unchanged.
            IPinInstance pin = (IPinInstance)obj;
            pinFactory.DeletePin(pin);
        }

        protected override INodeInstance CreateNodeInstance(System.Guid id, Runtime.NodeInstanceCreationArguments args)
        {
            // The builder's result must implement IRootNodeInstance, or the cast throws before the
            // container is assigned.
            IRootNodeInstance instance = (IRootNodeInstance)args.Metadata.NodeBuilder.CreateNode(id, args);
            instance.AssignContainer(this);
            return instance;
        }

        #region ISinkPinFactory Members

        
        
        public SeldaVik.Runtime.Graph.IEventSourcePin<T> CreateEventSource<T>(string name)
        {
           // Event pins keep the given name with no numbering. The factory's EndBulkUpdate only
           // removes data pins, so these pins stay.
           return pinFactory.CreateEventSource<T>(name); 
        }

        public SeldaVik.Runtime.Graph.IEventSinkPin<T> CreateEventSink<T>(string name)
        {
            return pinFactory.CreateEventSink<T>(name);
        }

        public IEventCollectorPin CreateEventCollector(string name)
        {
            return pinFactory.CreateEventCollector(name);
        }

       

        #endregion


        /// <summary>
        /// Calling this again replaces the reference, but the earlier pin stays on the node.
        /// </summary>
        public void AppendFlowControl(string name, bool defaultValue, int order = 0)
        {
            flowControl = this.CreateDataSink<bool>(name, defaultValue, order);
        }
    }
}
