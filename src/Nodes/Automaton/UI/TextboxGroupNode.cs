/*
 * Exposes a grid of text boxes sized by Row Count and Column Count, each at least 1. A change to
 * either count resizes the grid through one handler. Each evaluation copies every child's text
 * into the output spread in child order, and the same texts are saved and restored as a string
 * array.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "TextGroup", Category = "UI", SystemName = "flt.ui.textgroup", Header = "Widget", Help = "Creates a group of sliders as embedded UI component.\r\n\r\nArgument usage: [size] Row and column count.\r\nor [row] [col] Row and column count (different values)")]
    public class TextboxGroupNode : BaseRootWidgetNodeInstance<SeldaVik.UIKit.TextboxGroup>, ISerializableContent
    {
        INodeParameter<Int32> row;
        INodeParameter<Int32> col;

        IDataSource<Spread<String>> output;

        public Boolean ApplyPostProperties
        {
            get { return true; }
        }

        protected override void Initialized()
        {
            row = Container.CreateParameter<Int32>("Row Count").SetLimit(1, Int32.MaxValue);
            col = Container.CreateParameter<Int32>("Column Count").SetLimit(1, Int32.MaxValue);

            // The constructor takes the column count before the row count, while SetRowColumn
            // below takes the row first.
            control = new SeldaVik.UIKit.TextboxGroup("", 0, 0, col.Value , row.Value);
            row.ValueChanged += row_ValueChanged;
            col.ValueChanged += row_ValueChanged;
            Container.RegisterProperty(control, () => control.Bounds);

            output = Container.CreateDataSource<Spread<String>>("Output");
            // A single Spread is created here and reused. Evaluate resizes and fills it in place,
            // so it must exist before the first evaluation.
            output.Value = new Spread<string>();
        }

        private void row_ValueChanged(object sender, EventArgs e)
        {
            control.SetRowColumn(row.Value, col.Value);
        }

        public override void Evaluate()
        {
            // Setting the slice count first makes the spread match the current number of boxes
            // before the loop writes into it by index.
            output.Value.SliceCount = control.Children.Count;
            for (int i = 0; i < control.Children.Count; i++)
            {
                output.Value[i] = control.Children[i].Text; 
            }
        }

        #region Load & Save

        public Type SerializedContentType
        {
            get { return typeof(String[]); }
        }

        public object SerializedContentObject
        {
            get
            {
                // A fresh array is filled on each read, so the saved value is a snapshot of the
                // texts at that moment.
                String[] value = new string[control.Children.Count];
                for (int i = 0; i < value.Length; i++)
                {
                    value[i] = control.Children[i].Text;
                }
                return value;
            }
            set
            {
                String[] saveValue = (String[])value;
                // The loop follows the saved array's length, so restoring needs the control to
                // have at least that many children. Any extra children keep their current text.
                for (int i = 0; i < saveValue.Length; i++)
                {
                    control.Children[i].Text = saveValue[i];
                }
            }
        }
        #endregion
    }
}
