/*
 * Generic root-patch node that routes values: each output copies the value of the input chosen by
 * its matching index pin. AssignContainer creates two count parameters, each limited to 2–20, and
 * three pin groups. The input group is sized by the input count; the index and output groups are
 * both sized by the output count. Value-change handlers keep the groups sized to the counts. As a
 * lazy evaluator, the node always wants its index pins. PreEvaluate records which inputs are
 * currently selected, so only those report needing an update before Evaluate copies them.
 */
using System;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Nodes.RootPatch {
    
    [RootPatchNode(Name = "MultiSwitch", Category = "Generic", SystemName = "flt.root.generic.multiswitch")]
    [OpenGeneric ]
    [ComVisible(false)]
    public class MultiSwitchNode<T> : IRootNodeInstance, ILazyEvaluator {
        
        private IRootNodeContainer container;
        private INodeParameter<int> inputCount;
        private INodeParameter<int> outputCount;
        
        private PinGroup<IDataSink<int>> indexes;
        private PinGroup<IDataSink<T>> inputs;
        private PinGroup<IDataSource<T>> outputs;
        
        public void AssignContainer(IRootNodeContainer container) {
            this.container = container;
            
            {
                // Of the two counts, only the input count is marked with MarkPlusMinus.
                this.inputCount = this.container.CreateParameter<int>("Input Count", 2).SetLimit(2, 20);
                this.inputCount.ValueChanged += Input_ValueChanged;
                this.container.MarkPlusMinus(this.inputCount);
            }
            
            {
                this.outputCount = this.container.CreateParameter<int>("Output Count", 2).SetLimit(2, 20);
                this.outputCount.ValueChanged += Output_ValueChanged;
            }
            
            this.inputs = new PinGroup<IDataSink<T>>(this.container.PinFactory, CreateInputPin);
            this.indexes = new PinGroup<IDataSink<int>>(this.container.PinFactory, CreateIndexPin);
            this.outputs = new PinGroup<IDataSource<T>>(this.container.PinFactory, CreateOutputPin);
            
            this.inputs.Resize(this.inputCount.Value);
            this.indexes.Resize(this.outputCount.Value);
            this.outputs.Resize(this.outputCount.Value);
        }
        
        private IDataSink<int> CreateIndexPin(int i) {
            int j = i;
            return this.container.CreateDataSink<int>("Index " + j.ToString(), 0, j);
        }
        
        private IDataSink<T> CreateInputPin(int i) {
            int index = i;
            int offset = 10000;
            return this.container.CreateDataSink<T>("Input " + index.ToString(), offset + index);
        }
        
        private IDataSource<T> CreateOutputPin(int i) {
            int index = i;
            int offset = 100000;
            return this.container.CreateDataSource<T>("Output " + index.ToString(), offset + index);
        }
        
        /// <summary>
        /// Filled by PreEvaluate and read by NeedsUpdate. It holds one entry per output, so the
        /// same input appears more than once when several outputs select it.
        /// </summary>
        List<IPinInstance> selectedPins = new List<IPinInstance>();
        
        public void Evaluate() {
            for (int i = 0; i < this.outputCount.Value; i++) {
                // Each index value goes straight to GetPin. With indexes 1 and 0, Output 0
                // receives Input 1 and Output 1 receives Input 0. The loop needs the index and
                // output groups to have the same size, which Output_ValueChanged keeps by resizing
                // both.
                this.outputs.Pins[i].Value = this.inputs.GetPin(this.indexes.Pins[i].Value).Value;
            }
        }
        
        private void Input_ValueChanged(object sender, EventArgs e) {
            this.inputs.Resize(this.inputCount.Value);
        }
        
        private void Output_ValueChanged(object sender, EventArgs e) {
            this.indexes.Resize(outputCount.Value);
            this.outputs.Resize(this.outputCount.Value);
        }
        
        /// <summary>
        /// Nothing is released here.
        /// </summary>
        public void Dispose() {
        }

        public void PreEvaluate()
        {
            selectedPins.Clear();
            for (int i = 0; i < this.outputCount.Value; i++)
            {
                // This must run before NeedsUpdate is asked, so the selections match the current
                // index values. Index pins are never lazy, so their values are available at this
                // point.
                selectedPins.Add((IPinInstance)this.inputs.GetPin(this.indexes.Pins[i].Value));
            }
        }

        public bool IsLazy(object pin)
        {
            // Index pins are never lazy, because the routing depends on them. Every other pin is
            // treated as lazy.
            for (int i = 0; i < this.indexes.Pins.Count; i++)
                if (this.indexes.Pins[i] == pin)
                    return false;
            
            return true;
        }

        public bool NeedsUpdate(object pin)
        {
            // Pins are compared by reference. An input needs an update only if some output
            // selected it in the last PreEvaluate, so unselected inputs are not evaluated.
            for (int i = 0; i < this.selectedPins.Count; i++)
            {
                if (pin == this.selectedPins[i])
                    return true;
            }
            
            return false;
        }
    }
}
