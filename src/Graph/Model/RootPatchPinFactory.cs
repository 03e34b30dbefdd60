/*
 * Creates and removes the pins of one node in a root patch, holding each pin in inputs or outputs
 * and adding it to the node. During a bulk pass, requests for data sinks and sources reuse a pin
 * with a matching name, direction and instance type, and EndBulkUpdate then drops every data pin
 * that was not requested. New data pins get a name that is unique within their list, while event
 * pins keep the given name and are always created fresh. SetNode must be called first, because
 * every create and delete uses the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime;

namespace SeldaVik.Graph.Model
{
    [ComVisible(false)]
    public class RootPatchPinFactory : IRootPatchPinFactory
    {
        private Node node;
        public Node Node
        {
            get { return node; }
        }

        private List<Pin> inputs = new List<Pin>();
        private List<Pin> outputs = new List<Pin>();
        /// <summary>
        /// This is set between BeginBulkUpdate and EndBulkUpdate; only then does UpdatePin reuse
        /// pins.
        /// </summary>
        private bool bulkupdate = false;

        public void SetNode(Node node)
        {
            this.node = node;
        }

        /// <summary>
        /// Searches outputs only; GetSafeSourceName uses it to keep source names unique among
        /// outputs.
        /// </summary>
        private Pin CheckSource(string name)
        {
            foreach (Pin p in outputs)
            {
                if (p.Name == name) return p;
            }
            return null;
        }

        private Pin CheckSink(string name)
        {
            foreach (Pin p in inputs)
            {
                if (p.Name == name) return p;
            }
            return null;
        }

        /// <summary>
        /// Appends the smallest free number starting from 1. For example, if Value and Value1
        /// exist, Value2 is returned; a name that is free is returned unchanged. Event source pins
        /// are also kept in inputs, so their names count too.
        /// </summary>
        private string GetSafeSinkName(string name)
        {
            if (CheckSink(name) != null)
            {
                int i = 1;
                bool run = false;
                string result = name + i;
                while (!run)
                {
                    if (CheckSink(result) != null)
                    {
                        i++;
                        result = name + i;
                    }
                    else
                    {
                        run = true;
                    }
                }
                return result;
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Uses the same numbering scheme over outputs, which also hold event sink and event
        /// collector pins.
        /// </summary>
        private string GetSafeSourceName(string name)
        {

            if (CheckSource(name) != null)
            {
                int i = 1;
                bool run = false;
                string result = name + i;
                while (!run)
                {
                    if (CheckSource(result) != null)
                    {
                        i++;
                        result = name + i;
                    }
                    else
                    {
                        run = true;
                    }
                }
                return result;
            }
            else
            {
                return name;
            }
        }


        /// <summary>
        /// Compares instances by reference and returns null when the instance belongs to no pin of
        /// this factory.
        /// </summary>
        public IPin GetPin(IPinInstance instance)
        {
            foreach (Pin p in inputs)
            {
                if (p.RawInstance == instance)
                    return p;
            }
            foreach (Pin p in outputs)
            {
                if (p.RawInstance == instance)
                    return p;
            }
            return null;
        }


        /// <summary>
        /// Removes the matching pin from inputs and outputs and from the node; if several pins
        /// match in one list, the last one found is removed. No update hook runs afterwards.
        /// </summary>
        public void DeletePin(IPinInstance pin)
        {


            Pin toDelete = null;
            foreach (Pin dPin in inputs)
            {
                if (dPin.RawInstance == pin)
                {
                    toDelete = dPin;
                }


            }
            if (toDelete != null)
            {
                inputs.Remove(toDelete);
                Node.RemovePin(CommandSource.Runtime, toDelete);
            }
            toDelete = null;
            foreach (Pin dPin in outputs)
            {
                if (dPin.RawInstance == pin)
                {
                    toDelete = dPin;
                }
            }
            if (toDelete != null)
            {
                outputs.Remove(toDelete);
                Node.RemovePin(CommandSource.Runtime, toDelete);
            }
        }

        #region ISinkPinFactory Members

        

        public IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata)
        {
            // Inside a bulk pass, a matching pin is reused and UpdatePin has already marked it in
            // currentlist. Otherwise a new pin is built below.
            DataSourcePin<T> x = UpdatePin<DataSourcePin<T>>(metadata.Name,
                PinDirection.Source);
            if (x == null)
            {
                DataSourcePin<T> s = new DataSourcePin<T>();
                s.Name = GetSafeSourceName(metadata.Name);

                DataPin Pin = new DataPin(node, 0, 0, s, true, metadata);
                // The order comes from the metadata, which is also handed to the pin.
                Pin.Order = metadata.Order;
                x = s;
                outputs.Add(Pin);
                node.AddPin(Pin);
                // Marking the pin keeps EndBulkUpdate from deleting it when it is created inside a
                // bulk pass.
                currentlist.Add(Pin);
            }

            return x;
        }

        /// <summary>
        /// The pin argument must be an IPinInstance, or the cast throws. A null pin is ignored.
        /// </summary>
        public void SetOrder(object pin, int order)
        {
            IPinInstance instance = (IPinInstance)pin;
            if (instance != null)
            {
                IPin p = GetPin(instance);
                p.Order = order;
            }
        }

        /// <summary>
        /// Pins requested or reused during the current bulk pass; BeginBulkUpdate clears it.
        /// </summary>
        private List<IPin> currentlist = new List<IPin>();
        public IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata)
        {
            DataSinkPin<T> x = UpdatePin<DataSinkPin<T>>(metadata.Name,
                PinDirection.Sink);
            if (x == null)
            {
                DataSinkPin<T> s = new DataSinkPin<T>();
                s.Name = GetSafeSinkName(metadata.Name);

                DataPin Pin = new DataPin(node, 0, 0, s, true, metadata);
                Pin.Order = metadata.Order;
                x = s;
                inputs.Add(Pin);
                node.AddPin(Pin);
                currentlist.Add(Pin);
            }

            return x;
        }

        /// <summary>
        /// Differs from CreateDataSink only in setting the default on a newly built pin. A reused
        /// pin keeps whatever default it already had.
        /// </summary>
        public IDataSink<T> CreateDataSinkWithDefault<T>(PropertyMetadata metadata, T defaultValue)
        {
            DataSinkPin<T> x = UpdatePin<DataSinkPin<T>>(metadata.Name,
                PinDirection.Sink);
            if (x == null)
            {
                DataSinkPin<T> s = new DataSinkPin<T>();
                s.Name = GetSafeSinkName(metadata.Name);
                s.SetDefault(defaultValue);
                DataPin Pin = new DataPin(node, 0, 0, s, true, metadata);
                Pin.Order = metadata.Order;
                x = s;
                inputs.Add(Pin);
                node.AddPin(Pin);
                currentlist.Add(Pin);
            }

            return x;
        }

        /// <summary>
        /// Always creates a new pin, never reuses one, and adds it to currentlist.
        /// </summary>
        public IDataCollector<T> CreateSinkCollector<T>(PropertyMetadata metadata)
        {
            GenericSinkCollectorPin<T> s = new GenericSinkCollectorPin<T>();
            s.Name = GetSafeSinkName(metadata.Name);

            DataPin Pin = new DataPin(node, 0, 0, s, true, metadata);
            Pin.Order = metadata.Order;
            inputs.Add(Pin);
            node.AddPin(Pin);
            currentlist.Add(Pin);
            return s;
        }

        /// <summary>
        /// Event pins skip reuse, unique naming and currentlist. An event sink pin is placed in
        /// outputs.
        /// </summary>
        public SeldaVik.Runtime.Graph.IEventSinkPin<T> CreateEventSink<T>(string name)
        {
            EventSinkPin<T> s = new EventSinkPin<T>();
            s.Name = name;

            EventPin Pin = new EventPin(node, 0, 0, s, false, true);

            outputs.Add(Pin);
            node.AddPin(Pin);
            return s;
        }

        public IEventCollectorPin CreateEventCollector(string name)
        {
            EventCollectorPin s = new EventCollectorPin();
            s.Name = name;

            EventPin Pin = new EventPin(node, 0, 0, s, true, true);

            outputs.Add(Pin);
            node.AddPin(Pin);
            return s;
        }

        /// <summary>
        /// An event source pin is placed in inputs, the opposite of data source pins.
        /// </summary>
        public IEventSourcePin<T> CreateEventSource<T>(string name)
        {
            EventSourcePin<T> s = new EventSourcePin<T>();
            s.Name = name;

            EventPin Pin = new EventPin(node, 0, 0, s, false, true);

            inputs.Add(Pin);
            node.AddPin(Pin);
            return s;
        }

        /// <summary>
        /// Starts a bulk pass; the create calls that follow reuse matching data pins until
        /// EndBulkUpdate.
        /// </summary>
        public void BeginBulkUpdate()
        {
            currentlist.Clear();
            bulkupdate = true;
        }

        /// <summary>
        /// Clears the flag first so any later create call builds fresh pins. Both lists are copied
        /// before deleting because DeletePin changes them. Only data pins are collected, so event
        /// pins in either list are left in place.
        /// </summary>
        public void EndBulkUpdate()
        {
            bulkupdate = false;
            List<DataPin> p = new List<DataPin>();
            foreach (Pin pin in inputs)
            {
                if (pin is DataPin)
                    p.Add((DataPin)pin);
            }

            foreach (Pin pin in outputs)
            {
                if (pin is DataPin)
                    p.Add((DataPin)pin);
            }

            foreach (DataPin pin in p)
            {
                if (!currentlist.Contains(pin))
                    DeletePin(pin.Instance);
            }
        }

        /// <summary>
        /// Searches inputs before outputs for the pin of that name and direction.
        /// </summary>
        private IPin FindPin(string name, PinDirection direction)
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

        // checks if pin instance should be updated and returns instance
        // T is new instance type
        private T UpdatePin<T>(string name, PinDirection direction) where T: IPinInstance
        {
            // Outside a bulk pass nothing is reused, so every caller builds a new pin.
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
                    // A same-named pin of the same direction but another type is removed so the
                    // caller can build its replacement.
                    DeletePin(p.RawInstance);
                    return default(T);
                }
            }
            return default(T);
        }

        #endregion


        #region Load


        /// <summary>
        /// Reports, by reference comparison, whether the instance belongs to a pin in inputs. That
        /// list holds event source pins as well as data sinks and collectors.
        /// </summary>
        public bool FindInputPin(IPinInstance instance)
        {
            for (int i = 0; i < inputs.Count; i++)
            {
                if (inputs[i].RawInstance == instance)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
