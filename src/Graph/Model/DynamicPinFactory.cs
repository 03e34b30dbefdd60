/*
 * Creates and tracks the data pins of a node, keeping sinks in inputs and sources in outputs, and
 * supports rebuilding them in a bulk pass. Between BeginBulkUpdate and EndBulkUpdate, each create
 * call first looks for an existing pin with the same name, direction and instance type, reuses it
 * and marks it in currentlist. EndBulkUpdate then deletes every listed pin that was not marked.
 * SetNode must be called before any pin is created or deleted, because new pins attach to that
 * node. OnPinsUpdated is a hook for derived classes; it runs after a pin is created or deleted,
 * after a pin's order changes and at the end of a bulk update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Model
{
    [ComVisible(false)]
    public class DynamicPinFactory
    {
        protected List<IPin> inputs = new List<IPin>();
        protected List<IPin> outputs = new List<IPin>();
        /// <summary>
        /// Pins requested or reused during the current bulk pass; EndBulkUpdate keeps only these
        /// and BeginBulkUpdate clears the list.
        /// </summary>
        protected List<IPin> currentlist = new List<IPin>();
        /// <summary>
        /// While this is true, create calls try to reuse an existing pin instead of always building
        /// a new one.
        /// </summary>
        private bool bulkupdate = false;

        protected virtual void OnPinsUpdated()
        {
        }

        public virtual void BeginBulkUpdate()
        {
            currentlist.Clear();
            bulkupdate = true;
        }

        public void EndBulkUpdate()
        {
            // The flag is cleared first, so create calls after this point build fresh pins. Both
            // lists are copied into p because DeletePin removes from them while the loop below
            // runs.
            bulkupdate = false;
            List<DataPin> p = new List<DataPin>();
            foreach (DataPin pin in inputs)
            {
                p.Add(pin);
            }

           foreach (DataPin pin in outputs)
            {
               p.Add (pin);
            }

            foreach (DataPin pin in p)
            {
                // For example, if a node had pins A and B and only A was requested during the
                // pass, B is deleted here.
                if (!currentlist.Contains(pin))
                    DeletePin(pin.Instance);
            }

            OnPinsUpdated();
        }

        private Node node;
        public Node Node
        {
            get { return node; }
        }

        public void SetNode(Node node)
        {
            this.node = node;
        }


        /// <summary>
        /// Inputs are searched before outputs. The first pin whose name and direction both match is
        /// returned, or null if none does.
        /// </summary>
        protected IPin FindPin(string name, PinDirection direction)
        {
            foreach (IPin pin in inputs)
            {
                if (pin.Name == name && pin.Direction == direction)
                    return pin;
            }
            foreach (IPin pin in outputs)
            {
                if (pin.Name == name && pin.Direction == direction)
                    return pin;
            }
            return null;
        }

        protected IPin CreateEventPin(INode node, int x, int y, IEventPinInstance instance, bool collector, bool h)
        {
            var pin = new EventPin(node, x, y, instance, collector, h);
            ((Node)node).AddPin(pin);
            return pin;
        }



        // checks if pin instance should be updated and returns instance
        // T is new instance type
        private T UpdatePin<T>(string name, PinDirection direction) where T : IPinInstance
        {
            // Outside a bulk pass nothing is reused, so every caller creates a new pin.
            if (bulkupdate)
            {
                IPin p = FindPin(name, direction);
                if (p == null)
                    return default(T);
                else if (p.RawInstance is T && p.Direction == direction)
                {
                    currentlist.Add(p);
                    return (T)p.RawInstance;
                }
                else
                {
                    // A pin with the same name and direction but another instance type is deleted,
                    // so the caller can build a replacement of the new type.
                    DeletePin(p.RawInstance);
                    return default(T);
                }
            }
            return default(T);
        }

        protected SeldaVik.Core.IDataSource<TInstance> CreateDataSource<TInstance>(string name, int order)
        {
            return CreatePin<DataSourcePin<TInstance>>(name, PinDirection.Source, order);
        }

        protected SeldaVik.Core.IDataSink<TInstance> CreateDataSink<TInstance>(string name, int order)
        {
            return CreatePin<DataSinkPin<TInstance>>(name, PinDirection.Sink, order);
        }

        protected T CreatePin<T>(string name, PinDirection dir, int order, bool h = true)
            where T:IDataPinInstance, new()
        {   
            // A non-null result is a reused pin that is already attached to the node, so it is
            // returned unchanged.
            T x = UpdatePin<T>(name, dir);
            if (x == null)
            {
                x = new T();
                x.Name = name;

                // The pin name and order also serve as the metadata. The name is used exactly as
                // given and is not made unique.
                PropertyMetadata metadata = new PropertyMetadata(name, order);


                DataPin Pin = new DataPin(node, 0, 0, x, h, metadata);
                Pin.Order = order;
                // This subscription lets a reorder trigger OnPinsUpdated; DeletePin removes it
                // again.
                Pin.OrderChanged += new EventHandler(OnOrderChanged);
                // Sinks go to inputs and sources go to outputs, which is the split that FindPin
                // and DeletePin search.
                if (x.Direction == PinDirection.Sink)
                {
                    inputs.Add(Pin);
                }
                else
                {
                    outputs.Add(Pin);
                }
                node.AddPin(Pin);

                // Marking the new pin keeps EndBulkUpdate from deleting it when it is created
                // inside a bulk pass.
                currentlist.Add(Pin);
                OnPinsUpdated();
            }

            return x;

        }
        void OnOrderChanged(object sender, EventArgs e)
        {
            OnPinsUpdated();
        }


        /// <summary>
        /// Looks in both lists for the pin whose instance matches; if several match in one list,
        /// the last one found is removed. OnPinsUpdated runs even when nothing matched.
        /// </summary>
        public void DeletePin(IPinInstance pin)
        {
            DataPin toDelete = null;
            foreach (DataPin dPin in inputs)
            {
                if (dPin.Instance == pin)
                {
                    toDelete = dPin;
                }
            }
            if (toDelete != null)
            {
                toDelete.OrderChanged -= OnOrderChanged;
                inputs.Remove(toDelete);
                Node.RemovePin(CommandSource.Runtime, toDelete);
            }

            toDelete = null;
            foreach (DataPin dPin in outputs)
            {
                if (dPin.Instance == pin)
                {
                    toDelete = dPin;
                }
            }
            if (toDelete != null)
            {
                toDelete.OrderChanged -= OnOrderChanged;
                outputs.Remove(toDelete);
                Node.RemovePin(CommandSource.Runtime, toDelete);
            }

            OnPinsUpdated();
        }
    }
}
