/*
 * Exposes a radio-button widget with a configurable element count and a vertical or horizontal
 * layout. Each evaluation drives the selection from Input while Automate is true, then publishes
 * the selected index. The selected index is also saved and restored as the node's content.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using System;
using SharpDX;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "Radio", Category = "UI", SystemName = "flt.ui.radio", Header = "Widget")]
    public class RadioButtonNode : BaseRootWidgetNodeInstance<SeldaVik.UIKit.RadioButton>, ISerializableContent
    {
        IDataSink<Boolean> automate;
        IDataSink<int> input;

        INodeParameter<Int32> col;
        INodeParameter<Boolean> vertical;

        IDataSource<Int32> outputpin;

        public Boolean ApplyPostProperties
        {
            get { return true; }
        }

        protected override void Initialized()
        {
            // Limited to 1–30 and used when the control is built. Later changes re-run the
            // orientation handler and change the mapping Evaluate applies to Input.
            col = Container.CreateParameter<Int32>("Element Count", 3).SetLimit(1, 30);
            vertical = Container.CreateParameter<bool>("Vertical", false);
            col.ValueChanged += row_ValueChanged;
            vertical.ValueChanged += row_ValueChanged;

            automate = Container.CreateDataSink<Boolean>("Automate");
            control = new SeldaVik.UIKit.RadioButton("", 0, 0, col.Value, 20);
            input = Container.CreateDataSink<int>("Input");
            Container.RegisterProperty(control, () => control.Bounds);

            outputpin = Container.CreateDataSource<Int32>("Output");
            control.EnableUserInput = !automate.Value;
            // Applies the initial Vertical setting to the control's orientation.
            row_ValueChanged(this, EventArgs.Empty);
        }

        private void automate_ValueChanged(object sender, EventArgs e)
        {
            control.EnableUserInput = !automate.Value;
        }

        private void row_ValueChanged(object sender, EventArgs e)
        {
            control.Orientation = vertical.Value ? Orientation.Vertical : Orientation.Horizontal;
        }

        public override void Evaluate()
        {
            if (automate.Value)
            {
                Int32 i = Convert.ToInt32(input.Value);
                // Comparing the raw input first skips the mapping and the assignment when Input
                // already equals the current selection.
                if (i != control.SelectedIndex)
                {
                    // The input goes through InfiniteModIndexer with the Element Count before it
                    // reaches the control.
                    i = Core.Utilities.InfiniteModIndexer(i, col.Value);
                    control.SelectedIndex = i;
                }
            }
            outputpin.Value = control.SelectedIndex;
        }

        #region Load & Save

        public Type SerializedContentType
        {
            get { return typeof(Int32); }
        }

        public object SerializedContentObject
        {
            get
            {
                return control.SelectedIndex;
            }
            set
            {
                // A value that is not a boxed Int32 fails the cast, and the catch leaves the
                // current selection as it was.
                try
                {
                    control.SelectedIndex = (Int32)value; //always a single value
                }
                catch { }
            }
        }
        #endregion
    }
}
