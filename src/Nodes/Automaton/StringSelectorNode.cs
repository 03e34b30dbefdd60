/*
 * Wraps a string selector control as a graph node that feeds it a string input and publishes its
 * outputs on a resizable group of string pins. The Count parameter drives both the control's
 * element count and the number of pins, kept in step by count_ValueChanged. Evaluate pushes the
 * input into the control and copies each control output to the pin with the same index.
 */
using System;
using System.ComponentModel;
using SharpDX;
using SharpDX.Direct2D1;
using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.Hud.Base;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.UIKit.Controllers;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Properties;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Nodes.Automaton
{
    /// <summary>
    /// this creates buttons and outputs depending on which the user presses
    /// </summary>
    [RootPatchNode(
        Name = "StringSelector",
        Category = "UI",
        SystemName="flt.ui.stringselector",
        Header = "Widget")]
    public partial class StringSelectorNode : BaseRootWidgetNodeInstance<StringSelector>
    {
        INodeParameter<int> count;
        IDataSink<string> input;
        PinGroup<IDataSource<string>> outputpins;

        public bool PostAssign { get { return true; } }

        protected override void Initialized()
        {
            // Count is limited to the range 1 to 1000.
            this.count = this.Container.CreateParameter("Count", 4).SetLimit(1, 1000);
            this.count.ValueChanged += count_ValueChanged;

            // The control starts with 4 elements, matching the Count default above.
            this.control = new StringSelector("", "", 4);
            this.input = this.Container.CreateDataSink<string>("Input");

            this.outputpins = new PinGroup<IDataSource<string>>(this.Container.PinFactory, CreatePin);
            this.outputpins.Resize(count.Value);
        }

        IDataSource<string> CreatePin(int idx)
        {
            return this.Container.CreateDataSource<string>("Output " + idx);
        }

        void count_ValueChanged(object sender, EventArgs e)
        {
            var counted = control.Outputs.Count;
            // The control's element count and the pin group are both set from the same new Count
            // value, the control first.
            control.ElementCount = count.Value;
            this.outputpins.Resize(count.Value);
        }

        #region Access/Render/Interact

        public override void Evaluate()
        {
            // A null input is replaced by an empty string before it reaches the control.
            this.control.Input = input.Value != null ? input.Value : string.Empty;

            var updated = false;

            // Pins are indexed with the control's output index, so this relies on the pin group
            // holding at least as many pins as the control has outputs.
            for (int i = 0; i < control.Outputs.Count; ++i)
            {
                if (!updated)
                    updated = outputpins.Pins[i].Value != control.Outputs[i];

                outputpins.Pins[i].Value = control.Outputs[i];
            }
        }

        #endregion
    }
}
