/*
 * Acts as an input inside a patch. A pin created through the pin factory feeds this node's Output
 * each time Evaluate runs. AssignContainer subscribes to renames and to the Order parameter, and
 * creates the Output. SetSubPinFactory later creates the factory-side Input sink. After that,
 * renames copy the node title onto that pin's name, and Order changes reposition it. Dispose
 * unsubscribes from Renamed and deletes the factory pin if a factory was set.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Nodes.Root.Generic
{

    [RootPatchNode(Name = "Input", Category = "Generic", SystemName = "flt.root.generic.input", AlwaysRun = true)]
    [OpenGeneric]
    public class RootInputGenericNode<T> : IRootNodeInstance, IInletNode<IRootPatchPinFactory>, IDisposable
    {

        private IRootPatchPinFactory subPinFactory;
        private IRootNodeContainer container;
        private INodeParameter<int> order;


        private IDataSink<T> input;
        private IDataSource<T> output;

        #region Implementation of IRootNodeInstance

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;


            container.Renamed += OnRename;

            order = container.CreateParameter("Order", 0);
            order.ValueChanged += OrderChanged;

            output = container.CreateDataSource<T>("Output");
        }

        /// <summary>
        /// Does nothing until SetSubPinFactory has run, since subPinFactory and input are set there.
        /// </summary>
        private void OrderChanged(object sender, EventArgs e)
        {
            if (subPinFactory != null)
            {
                subPinFactory.SetOrder(input, order.Value);
            }
        }
        
        public void Evaluate()
        {
            // This requires SetSubPinFactory to have run, because input is assigned only there.
            output.Value = input.Value;
        }

        #endregion

        #region Implementation of IInletNode

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            subPinFactory = pinfactory;
            // The pin is created with the fixed name Input. It takes the node title only when the
            // next rename happens, and the current Order value is not applied here.
            input = pinfactory.CreateDataSink<T>(new PropertyMetadata("Input"));
        }

        #endregion

        private void OnRename(object sender, EventArgs e)
        {
            if (input != null)
            {
                ((IPinInstance)input).Name = container.Title.Value;
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Removing the handler stops the container's Renamed event from holding a reference to
            // this node.
            container.Renamed -= OnRename;

            if (subPinFactory != null)
            {
                subPinFactory.DeletePin((IPinInstance)input);
            }
        }


        #endregion
    }
}
