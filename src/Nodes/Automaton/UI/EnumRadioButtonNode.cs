/*
 * Builds a radio-button widget with one option for each name of the enum TEnum.
 * caption_ValueChanged fills names and the button labels, both at initialization and when the
 * orientation changes. A user selection parses the chosen name into current, and Evaluate writes
 * current to the Output pin. When Automate is set, Evaluate maps the Input value back to a button
 * index. The selected index is saved and restored as an int.
 */
using System;
using System.Linq;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    #region PluginInfo
    [RootPatchNode(Name = "EnumRadio", Category = "UI", SystemName = "flt.ui.enumradio", Header = "Widget")]
    #endregion PluginInfo
    [OpenGeneric()]
    public class EnumRadioButtonNode<TEnum> : BaseRootWidgetNodeInstance<RadioButton>, ISerializableContent
    {
        
		IDataSink<bool> automate;
        IDataSink<TEnum> input;
        IDataSource<TEnum> outputpin;

        /// <summary>
        /// Enum names in declaration order; button i shows names[i].
        /// </summary>
        string[] names;
        int elementCount;
        TEnum current;
        protected override void Initialized()
        {
			
			automate = Container.CreateDataSink<bool>("Automate");

            control = new RadioButton("", 0, 0, 1, 150);
            control.ShowCaption = true;
            control.ValueChanged += Control_ValueChanged;
            control.OrientationChanged += caption_ValueChanged;
            input = Container.CreateDataSink<TEnum>("Input");
			
			Container.RegisterProperty(control, () => control.Orientation, "Orientation");

			Container.RegisterProperty(control, () => control.Bounds);
			
            outputpin = Container.CreateDataSource<TEnum>("Output");
    

			control.EnableUserInput = !automate.Value;
            
            caption_ValueChanged(this, EventArgs.Empty);
        }

        void Control_ValueChanged(object sender, ControlEventArgs<RadioButton> args)
        {
            try
            {

                // Runs only after caption_ValueChanged has filled names. Before that, names is
                // null and the exception is swallowed, as is an out-of-range index.
                current = (TEnum)Enum.Parse(typeof(TEnum), names[control.SelectedIndex]);
            }
            catch { }
        }
		
		private void automate_ValueChanged(object sender, EventArgs e)
		{
			control.EnableUserInput = !automate.Value;
		}
        #region Event handling

        private void caption_ValueChanged(object sender, EventArgs e)
        {
            // This local holds the selected index and hides the current field; it is only used to
            // decide whether to reset the selection.
            int current = control.SelectedIndex;
            
         		names = Enum.GetNames(typeof(TEnum));
              
                // Enum member names are never empty, so the filter keeps every name and the button
                // indices stay aligned with names.
                string[]  values = names.Where(item => item.Length > 0).ToArray();
                // An enum with no members leaves the control as it was constructed.
                if (values.Length == 0)
                    return;

                control.ElementCount = values.Length;
                control.SetLabels(values);
                elementCount = values.Length;
                if (current >= elementCount)
                    control.SelectedIndex = 0;
            
        }

        #endregion Event handling

        public override void Evaluate()
        {
            // Outputs default(TEnum) until a selection change; when Automate is set, the Input pin drives selection and output.
            if (automate.Value)
            {
                current = input.Value;
                // Finds the button by the name produced by ToString. With members {A, B, C}, an
                // input of B gives "B" and index 1. An undefined value or a flag combination gives
                // a string such as "5" or "A, B" with no match. The buttons then keep their
                // selection while Output still carries the input value.
                int index = Array.IndexOf(names, current.ToString());
                if (index >= 0 && index != control.SelectedIndex)
                    control.SelectedIndex = index;
            }
            outputpin.Value = current;
        }

        #region Content handling

        public Type SerializedContentType
        {
            get { return typeof(int); }
        }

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
        public bool ApplyPostProperties
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
