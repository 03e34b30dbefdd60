/*
 * Shows a grid of sliders as a widget and exposes their values as a float array. Parameters for
 * rows, columns, orientation, range, digits and reset are forwarded to the slider group through
 * change handlers. Evaluate copies each child slider's value into the output array in child order.
 * Saving reads the same per-child values, and loading writes them back by position.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Linq;
using SharpDX;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "SliderGroup", Category = "UI", SystemName = "flt.ui.slidergroup", Header = "Widget", Help = "Creates a group of sliders as embedded UI component.\r\n\r\nArgument usage: [size] Row and column count.\r\nor [row] [col] Row and column count (different values)")]
    public class SliderGroupNode : BaseRootWidgetNodeInstance<SeldaVik.UIKit.SliderGroup>, ISerializableContent
    {

        INodeParameter<Boolean> vertical;
        INodeParameter<Int32> row;
        INodeParameter<Int32> col;
        INodeParameter<Single> fmin;
        INodeParameter<Single> fmax;
        INodeParameter<Boolean> freset;
        INodeParameter<Single> fdefault;
        INodeParameter<Int32> showdigit;

        /// <summary>
        /// One array is kept across evaluations, and Evaluate resizes it to match the current child
        /// count.
        /// </summary>
        IDataSource<Single[]> output;

        public Boolean ApplyPostProperties
        {
            get { return true; }
        }

        protected override void Initialized()
        {
            vertical = Container.CreateParameter<Boolean>("Vertical Alignment");
            // Row and Column Count are limited to at least 1, so the grid never asks for zero rows
            // or columns.
            row = Container.CreateParameter<Int32>("Row Count").SetLimit(1, Int32.MaxValue);
            col = Container.CreateParameter<Int32>("Column Count").SetLimit(1, Int32.MaxValue);

            // The grid is sized from the count values at creation. The constructor takes the
            // column count first, while SetRowColumn below takes the row count first.
            control = new SeldaVik.UIKit.SliderGroup("", 0, 0, col.Value , row.Value);
            row.ValueChanged += row_ValueChanged;
            col.ValueChanged += row_ValueChanged;

            fmin = Container.CreateParameter<Single>("MinValue" , 0f);
            fmax = Container.CreateParameter<Single>("MaxValue" , 1f);

            // Default Value is read only when Reset fires, so changing it alone moves no slider.
            fdefault = Container.CreateParameter<Single>("Default Value", 0.5f);
              
            // Reset is a bang. Each trigger sets every slider to Default Value.
            freset = Container.CreateParameter<Boolean>("Reset").SetBoolBehaviour(BoolBehaviour.Bang);
            freset.ValueChanged += freset_ValueChanged;

            Container.RegisterProperty(control, () => control.Bounds);
            Container.RegisterProperty(control, () => control.Padding, "Inner Padding");
            Container.RegisterProperty(control, () => control.ShowValue, "Show Value");
            Container.RegisterProperty(control, () => control.ShowActiveArea, "Show Active Area");
            Container.RegisterProperty(control, () => control.SliderWidth, "Slider Width");
            // The digit count shown on the sliders is limited to 0..50.
            showdigit = Container.CreateParameter<Int32>("Digits",2).SetLimit(0,50);
            showdigit.ValueChanged += showdigit_ValueChanged;

            // Min and max share one handler, so changing either one pushes both current values to
            // the control, min first.
            fmax.ValueChanged += fmax_ValueChanged;
            fmin.ValueChanged += fmax_ValueChanged;
            vertical.ValueChanged += Vertical_ValueChanged;

            output = Container.CreateDataSource<Single[]>("Output");
        }

        private void Vertical_ValueChanged(object sender, EventArgs e)
        {
            // A true value maps to a vertical layout and a false value maps to a horizontal one.
            control.Orientation = vertical.Value ? Hud.Base.Layout.Orientation.Vertical : Hud.Base.Layout.Orientation.Horizontal;
        }

        private void showdigit_ValueChanged(object sender, EventArgs e)
        {
            control.SetDigitCount(showdigit.Value);
        }

        private void freset_ValueChanged(object sender, EventArgs e)
        {
            control.SetSliders(fdefault.Value);
        }

        private void fmax_ValueChanged(object sender, EventArgs e)
        {
            // Both values are passed through as given, so any ordering between min and max is left
            // to the control.
            control.MinValue = fmin.Value;
            control.MaxValue = fmax.Value; 
        }

        private void row_ValueChanged(object sender, EventArgs e)
        {
            // Both counts are passed together, so a change to either one rebuilds the grid from
            // both current values.
            control.SetRowColumn(row.Value , col.Value);
        }

        public override void Evaluate()
        {
            // Array.Resize keeps the existing values and allocates a new array only when the child
            // count changed. The result is assigned back so the source holds the resized array.
            Single[] value = output.Value;
            Array.Resize<Single>(ref value, control.Children.Count);
            output.Value = value;

            // For example, a grid of 2 rows and 3 columns has 6 children. The array is resized to
            // length 6, and index i receives child i's value.
            for (int i = 0; i < control.Children.Count; i++)
            {
                // This writes straight into the array that output now holds, so no second
                // assignment is needed after the loop.
                output.Value[i] = control.Children[i].Value; 
            }
        }

        #region Load & Save

        public Type SerializedContentType
        {
            get { return typeof(Single[]); }
        }

        /// <summary>
        /// The save format is one float per slider, in child order.
        /// </summary>
        public object SerializedContentObject
        {
            get
            {
                // A new array is built here, so the saved object is never the array held by the
                // output pin.
                Single[] value = new Single[control.Children.Count];
                for (int i = 0; i < value.Length; i++)
                {
                    value[i] = control.Children[i].Value;
                }
                return value;
            }
            set
            {
                // The cast throws if the loaded object is not a float array, and no slider is
                // changed in that case.
                Single[] saveValue = (Single[])value;
                // Restore writes to children by saved position, so the grid must already have at
                // least saveValue.Length sliders.
                for (int i = 0; i < saveValue.Length; i++)
                {
                    control.Children[i].Value = saveValue[i];
                }
            }
        }
        #endregion
    }
}
