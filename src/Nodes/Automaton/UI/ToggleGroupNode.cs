/*
 * Exposes a grid of toggles as a bool array output. Row and column parameters, each limited to
 * 1–30 and defaulting to 3, reshape the grid when either changes, and Evaluate copies each child's
 * state into the array.
 */
using System;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "ToggleGroup", Category = "UI", SystemName = "flt.ui.togglegroup", Header = "Widget")]
	public class ToggleGroupNode : BaseRootWidgetNodeInstance<UIKit.ToggleGroup>
	{
        INodeParameter<int> row;
        INodeParameter<int> col;

        IDataSource<bool[]> output;
        protected override void Initialized()
        {
            row = Container.CreateParameter<int>("Row Count", 3).SetLimit(1,30);
            col= Container.CreateParameter<int>("Column Count", 3).SetLimit(1, 30);
            // The constructor takes the column count before the row count, while SetRowColumn
            // takes rows first.
            control = new UIKit.ToggleGroup("", 0, 0, col.Value, row.Value);
            row.ValueChanged += row_ValueChanged;
            col.ValueChanged += row_ValueChanged;
            output = Container.CreateDataSource<bool[]>("Output");
        }

        void row_ValueChanged(object sender, EventArgs e)
        {
            control.SetRowColumn(row.Value, col.Value);
        }

        public override void Evaluate()
        {
            var result = output.Value;
            // Array.Resize creates the array if it is still null and otherwise grows or shrinks it
            // to the current child count, so a reshaped grid shows up on the next Evaluate.
            Array.Resize(ref result, control.Children.Count);
            output.Value = result;
            for (int i = 0; i < control.Children.Count; i++)
            {
                output.Value[i] = control.Children[i].Value;
            }
        }
        
    }
}
