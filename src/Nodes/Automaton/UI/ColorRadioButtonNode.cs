/*
 * Builds a radio-button widget whose option labels are colour names read from the Caption text.
 * Each option gets a swatch view filled with that colour. Changes to Caption, Per Line or the
 * orientation all rerun caption_ValueChanged, which rebuilds the labels and swatches. Evaluate
 * publishes the selected index and its colour, and takes the index from the Input pin when
 * Automate is set. The selected index is saved and restored as an int.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
	//ColorRadioButtonNode
	
	#region PluginInfo
	[RootPatchNode(Name = "ColorRadio", Category = "UI", SystemName = "flt.ui.colorradio", Header="Widget")]
    #endregion PluginInfo
    public class ColorRadioButtonNode : BaseRootWidgetNodeInstance<RadioButton>, ISerializableContent
    {
		IDataSink<bool> automate;
        IDataSink<int> input;
        INodeParameter<string> caption;
        INodeParameter<bool> hideCaption;
        INodeParameter<bool> perline;
				
        IDataSource<int> outputpin;
        
        IDataSource<Color4> outputColor;
        
        /// <summary>
        /// One swatch per child button, in the same order, so a selected index also indexes this
        /// list.
        /// </summary>
        List<FlopButtonColorView> colorViews = new List<FlopButtonColorView>();

        int elementCount;

        protected override void Initialized()
        {
			caption = Container.CreateParameter("Caption", "label").SetStringType(StringType.Multiline);
			caption.ValueChanged += caption_ValueChanged;
            
			hideCaption = Container.CreateParameter("Hide Caption", true);

			automate = Container.CreateDataSink<bool>("Automate");

            control = new RadioButton("", 0, 0, 1, 150);
            control.ShowCaption = true;
            control.OrientationChanged += caption_ValueChanged;
            input = Container.CreateDataSink<int>("Input");
			
			Container.RegisterProperty(control, () => control.Orientation, "Orientation");
			
			perline = Container.CreateParameter("Per Line", false);
			perline.ValueChanged += caption_ValueChanged;
			
			Container.RegisterProperty(control, () => control.Bounds);
			
            outputpin = Container.CreateDataSource<int>("Output");
            
            outputColor = Container.CreateDataSource<Color4>("Color");

			control.EnableUserInput = !automate.Value;
            
            caption_ValueChanged(this, EventArgs.Empty);
        }
		
		private void automate_ValueChanged(object sender, EventArgs e)
		{
			control.EnableUserInput = !automate.Value;
		}
        #region Event handling

        private void caption_ValueChanged(object sender, EventArgs e)
        {
            int current = control.SelectedIndex;
            try
            {
                string[] values;
                // Without Per Line, labels are separated by ';'. With it, the text is split on
                // '\r' and on '\n' separately, so a "\r\n" pair leaves empty pieces that the
                // filter below removes. For example, "Red;;Blue" becomes ["Red", "", "Blue"] and
                // then ["Red", "Blue"].
                if (!perline.Value)
                    values = caption.Value.Split(";".ToCharArray());
                else
                    values = caption.Value.Split("\r\n".ToCharArray());
                //Trim empty Strings
                values = values.Where(item => item.Length > 0).ToArray();

                // Caption text with no labels returns before anything changes, so the previous
                // labels and swatches stay.
                if (values.Length == 0)
                    return;
                control.ElementCount = values.Length;
                control.SetLabels(values);
                elementCount = values.Length;
                // Drops a selection that no longer exists after the list shrank, going back to the
                // first option.
                if (current >= elementCount)
                    control.SelectedIndex = 0;

                colorViews.Clear();
                // Each child is paired with the label at the same position.
                for (int i = 0; i < control.Children.Count; i++)
                {
                	var flop = control.Children[i];
                	
                	var colorview = new FlopButtonColorView(flop);
                	// Looks up a public static field of SharpDX Color named exactly like the
                	// label, matching case. If no such field exists, GetField returns null and the
                	// next line throws. The empty catch then ends the rebuild, and colorViews
                	// keeps only the swatches built before that point.
                	var colorField = typeof(Color).GetField(values[i], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                	// GetValue returns a boxed Color, so it is unboxed as Color before being
                	// converted to Color4.
                	colorview.Color = (Color4) (Color) colorField.GetValue(null);
                	flop.SetCustomView(colorview);
                	
                	colorViews.Add(colorview);
				}
            }
            catch
            {
            }
        }

        #endregion Event handling

        public override void Evaluate()
        {
	       	// In Automate mode, the Input pin overwrites the selection on every evaluation,
	       	// replacing any user choice.
	       	if (automate.Value)
            	control.SelectedIndex = input.Value;
            outputpin.Value = control.SelectedIndex;
            // Indexes colorViews by the selection; the colour output keeps its last value if no
            // colour was built for that index.
            int selected = control.SelectedIndex;
            if (selected >= 0 && selected < colorViews.Count)
                outputColor.Value = colorViews[selected].Color;
        }

        #region PostProperties
        public bool ApplyPostProperties
        {
            get
            {
                return true;
            }
        }
        #endregion PostProperties
        #region Content handling

        public Type SerializedContentType
        {
            get { return typeof(int); }
        }

        /// <summary>
        /// Persists only the selected index. The setter casts directly, so the stored object must
        /// be a boxed int.
        /// </summary>
        public object SerializedContentObject
        {
            get
            {
                return control.SelectedIndex;
            }
            set
            {
                control.SelectedIndex = (int)value;
            }
        }
        #endregion
    }
}
