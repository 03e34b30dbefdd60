/*
 * Used for patch outputs, mirroring the input node. Values arriving at this node's Input sink are
 * copied each time Evaluate runs to an Output source that the pin factory creates in
 * SetSubPinFactory. AssignContainer creates the Input and subscribes to renames and the Order
 * parameter. Once the factory pin exists, renames copy the node title onto its name. Dispose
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
    [RootPatchNode(Name = "Output", Category = "Generic", SystemName = "flt.root.generic.output", AlwaysRun = true)]
    [OpenGeneric]
    public class RootOutputGenericNode<T> : IRootNodeInstance, IInletNode<IRootPatchPinFactory>, IDisposable
    {
        private IRootPatchPinFactory subPinFactory;
        private IRootNodeContainer container;
        private IDataSink<T> input;
        private IDataSource<T> output;

        private INodeParameter<int> order;

        #region Implementation of IRootNodeInstance

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            container.Renamed += OnRename;

            input = container.CreateDataSink<T>("Input");


            order = container.CreateParameter("Order", 0);
            order.ValueChanged += OrderChanged;
        }

        private void OnRename(object sender, EventArgs e)
        {
            // Renames that arrive before SetSubPinFactory are skipped. The title is not copied
            // later when the pin is created.
            if (output != null)
            {
                ((IPinInstance)output).Name = container.Title.Value;
            }
        }

        /// <summary>
        /// Reorders the outer pin; does nothing until the pin factory is set.
        /// </summary>
        private void OrderChanged(object sender, EventArgs e)
        {
            if (subPinFactory != null)
            {
                subPinFactory.SetOrder(output, order.Value);
            }
        }

        public void Evaluate()
        {
            // output exists only after SetSubPinFactory, so that call must come before Evaluate.
            output.Value = input.Value;
        }

        #endregion

        #region Implementation of IInletNode

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            subPinFactory = pinfactory;

            // The pin is created under the name Output, and a later rename replaces that name with
            // the node title.
            output = pinfactory.CreateDataSource<T>(new PropertyMetadata("Output"));
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            container.Renamed -= OnRename;
            if (subPinFactory != null)
            {
                subPinFactory.DeletePin((IPinInstance)output);
            }
        }
        #endregion
    }
}
