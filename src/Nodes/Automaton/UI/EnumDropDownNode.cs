/*
 * Builds a drop-down that lists the names of the enum TEnum and outputs the chosen member. A
 * selection change parses the selected name back into TEnum and stores it in current, and Evaluate
 * copies current to the Output pin. Until the first selection change, the output is
 * default(TEnum).
 */
using System;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.API;
using SeldaVik.UIKit;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    #region PluginInfo
    [RootPatchNode(Name = "EnumDropDown", Category = "UI", SystemName = "flt.ui.enumdropdown", Header = "Widget")]
	#endregion PluginInfo
    [OpenGeneric()]
    public class EnumDropDownNode<TEnum> : BaseRootWidgetNodeInstance<DropDown>
    {
		
        IDataSource<TEnum> outputpin;
        string[] names;
        /// <summary>
        /// Last successfully parsed selection. It is written only by the selection handler and read
        /// by Evaluate.
        /// </summary>
        TEnum current;
        protected override void Initialized()
        {
            names = Enum.GetNames(typeof(TEnum));
            control = new DropDown("", Vector2.Zero, names.Length);
            control.Data = names;
            control.SelectionChanged += Control_ValueChanged;
            outputpin = Container.CreateDataSource<TEnum>("Output");
        }

        void Control_ValueChanged(object sender, EventArgs args)
        {
            try
            {

                // Names come from Enum.GetNames, so parsing them back succeeds. An out-of-range
                // index throws instead, and the catch leaves current unchanged.
                current = (TEnum)Enum.Parse(typeof(TEnum), names[control.SelectedIndex]);
            }
            catch { }
        }


        public override void Evaluate()
        {
            outputpin.Value = current;
        }
    }
}
