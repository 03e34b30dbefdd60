/*
 * Wraps a NumericUpDown widget as a graph node that copies its integer value to an "Output" data
 * source on each Evaluate. Initialized builds the control and exposes its minimum, maximum and
 * step as editable properties.
 */
using System.Linq.Expressions;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "NumericUpDown", Category = "UI", SystemName = "flt.ui.numupdown", Header = "Widget")]
    public class NumericUpDownNode : BaseRootWidgetNodeInstance<NumericUpDown>
    {
        IDataSource<int> output;

        public bool PostAssign => true;

        /// <summary>
        /// The output shows the new value only after the next Evaluate.
        /// </summary>
        public void SetValue(int value)
        {
            control.SetValue(value);
        }

        protected override void Initialized()
        {
            control = new NumericUpDown(null, Vector2.Zero, 0, -10, 10, 1);

            Container.RegisterProperty(control, () => control.MinValue, "Minimum Value");
            Container.RegisterProperty(control, () => control.MaxValue, "Maximum Value");
            Container.RegisterProperty(control, () => control.Step);

            output = Container.CreateDataSource<int>("Output");
        }

        public override void Evaluate()
        {
            // Copying here once per evaluation keeps the data source in step with the widget.
            output.Value = control.Value;
        }
    }

}
