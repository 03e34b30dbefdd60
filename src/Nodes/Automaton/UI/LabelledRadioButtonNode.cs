/*
 * Exposes a radio-button widget whose option labels come from a multiline Caption, split on
 * semicolons or, with Per Line set, on line breaks. Changes to Caption, Per Line and the control's
 * orientation all rebuild the labels through one handler. Each evaluation drives the selection
 * from Input while Automate is true, then publishes the selected index. The selected index is also
 * saved and restored as the node's content.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using System;
using System.Linq;
using SharpDX;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "LabelledRadio", Category = "UI", SystemName = "flt.ui.labelradio", Header = "Widget")]
    public class LabelledRadioButtonNode : BaseRootWidgetNodeInstance<SeldaVik.UIKit.RadioButton>, ISerializableContent
    {
        IDataSink<Boolean> automate;
        IDataSink<int> input;
        INodeParameter<String> caption;
        INodeParameter<Boolean> hideCaption;
        INodeParameter<bool> perline;

        IDataSource<Int32> outputpin;

        int elementCount;

        protected override void Initialized()
        {
            caption = Container.CreateParameter<String>("Caption", "label").SetStringType(StringType.Multiline);
            caption.ValueChanged += caption_ValueChanged;
            hideCaption = Container.CreateParameter<Boolean>("Hide Caption", true);
            automate = Container.CreateDataSink<Boolean>("Automate");
            control = new SeldaVik.UIKit.RadioButton("", 0, 0, 1, 30);
            control.ShowCaption = true;
            // Orientation changes rebuild the labels too, because the same handler is attached
            // here.
            control.OrientationChanged += caption_ValueChanged;
            input = Container.CreateDataSink<int>("Input");
            Container.RegisterProperty(control, () => control.Orientation);
            perline = Container.CreateParameter<bool>("Per Line");
            perline.ValueChanged += caption_ValueChanged;
            Container.RegisterProperty(control, () => control.Bounds);

            outputpin= Container.CreateDataSource<Int32>("Output");
            // User input is disabled whenever Automate is already true at initialization.
            control.EnableUserInput = !automate.Value;
            // Builds the initial labels from the default Caption. This call has to come after
            // perline is created, because the handler reads perline.Value.
            caption_ValueChanged(this, EventArgs.Empty);

        }

        private void automate_ValueChanged(object sender, EventArgs e)
        {
            control.EnableUserInput = !automate.Value;
        }

        private void caption_ValueChanged(object sender, EventArgs e)
        {
            // The selection is captured before relabelling so it can be kept when it still fits
            // the new count.
            int lastIndex = control.SelectedIndex;
            try
            {
                var captions = caption.Value.Split(";".ToCharArray());
                if (perline.Value)
                {
                    // Splitting on each newline character leaves empty entries, e.g. "a\r\nb"
                    // gives ["a", "", "b"], and the filter below drops them. Semicolons are not
                    // split in this mode.
                    captions = caption.Value.Split(Environment.NewLine.ToCharArray());
                }
                var labels = captions.Where(item => item.Length > 0).ToArray();
                // An empty result, such as a Caption of ";;", leaves the previous labels and count
                // in place.
                if (labels.Length > 0)
                {
                    control.ElementCount = labels.Length;
                    control.SetLabels(labels);
                    elementCount = labels.Length;
                    // E.g. index 4 with three new labels is reset to 0, while index 1 is kept.
                    if (lastIndex >= elementCount)
                        control.SelectedIndex = 0;
                }
               
            }
            catch
            {

            }
        }

        public override void Evaluate()
        {
            if (automate.Value)
            {
                // Input is assigned unchanged, with no wrapping into the label range.
                control.SelectedIndex = input.Value;

            }

            outputpin.Value = control.SelectedIndex;
        }

        public bool ApplyPostProperties
        {
            get { return true; }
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
                // The unboxing cast requires a boxed Int32, and any other boxed type throws
                // InvalidCastException.
                control.SelectedIndex = (Int32)value;
            }
        }
        #endregion
    }
}
