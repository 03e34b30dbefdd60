/*
 * Sends one input from a variable group of inputs to the single output, chosen by the integer
 * Index sink. Utilities.InfiniteModIndexer maps the index into range against the group's element
 * count. As a lazy evaluator, the node reports every pin except Index as lazy. PreEvaluate records
 * the chosen input sink, so NeedsUpdate returns true only for that sink.
 */
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Nodes.Automaton.Generic
{
    [RootPatchNode(Name = "Switch", Category = "Generic", SystemName = "flt.root.generic.switch")]
    [OpenGeneric]
    public class SwitchGenericNode<T> : IRootNodeInstance, ILazyEvaluator
    {
        private DataSinkInputGroup<T> inputGroup;
        private IDataSink<int> index;
        private IDataSource<T> output;


        #region Implementation of IRootNodeInstance

        public void AssignContainer(IRootNodeContainer container)
        {
            index = container.CreateDataSink("Index", 0);
            inputGroup = new DataSinkInputGroup<T>(container, container, "Input");
            output = container.CreateDataSource<T>("Output");

        }

        public void Evaluate()
        {
            var selectedPinIndex = Utilities.InfiniteModIndexer(index.Value, inputGroup.ElementCount); 
            output.Value = inputGroup.GetSink(selectedPinIndex).Value;
        }

        #endregion

        #region Implementation of ILazyEvaluator

        public bool IsLazy(Object inputObject)
        {
            // Only the Index sink is reported as not lazy.
            return inputObject != index;
        }

        private object selectedPin;

        public bool NeedsUpdate(object inputObject)
        {
            // This compares against the sink recorded by the latest PreEvaluate call. Before the
            // first call, selectedPin is null.
            return inputObject == selectedPin;
        }

        public void PreEvaluate()
        {
            var selectedPinIndex = Utilities.InfiniteModIndexer(index.Value, inputGroup.ElementCount);

            selectedPin = inputGroup.GetSink(selectedPinIndex);
        }

        #endregion

    }
}
