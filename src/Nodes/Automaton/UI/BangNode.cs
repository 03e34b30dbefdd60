/*
 * Turns a button click into a true pulse on the Output pin that lasts one evaluation. The click
 * handler only sets a flag, and Evaluate consumes it. The Show Name parameter and, when it exists,
 * the container title both drive what name the button displays.
 */
using System;
using System.ComponentModel;

using SharpDX;

using SeldaVik.Core;
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Services;
using SeldaVik.Hud.Base;
using SeldaVik.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
	#region PluginInfo
	[RootPatchNode(Name = "Bang", Category = "UI", SystemName = "flt.ui.bang", Header="Widget")]
	#endregion PluginInfo
	public class BangNode : BaseRootWidgetNodeInstance<BangButton>
	{
		INodeParameter<bool> showname;
		IDataSource<bool> output;
		
		//Automaton stuff
		bool invalidate = false;
		

		//Overrides
		protected override void Initialized()
		{
			control = new BangButton();
			output = Container.CreateDataSource<bool>("Output");
			control.Clicked += ControlClicked;
			showname = Container.CreateParameter("Show Name", false);
			showname.ValueChanged += showname_ValueChanged;
			// The title may be absent; showname_ValueChanged reads Container.Title.Value
			// only when it is present.
			if (Container.Title != null)
				Container.Title.ValueChanged += showname_ValueChanged;
		}

		void showname_ValueChanged(object sender, EventArgs e)
		{
			// Runs on a change to either Show Name or the title, so each change refreshes both the
			// visibility and the text.
			control.ShowName = showname.Value;
			if (Container.Title != null)
				control.Name = Container.Title.Value;
		}

		private void ControlClicked(object sender, EventArgs args)
		{
			// Several clicks between two evaluations set the same flag, so they produce a single
			// pulse.
			invalidate = true;
		}
		

	
		//Node interface implementations
		public override void Evaluate()
		{
			// The flag is cleared as soon as it is read, so Output is true for exactly one
			// evaluation and then falls back to false.
			if (invalidate)
			{
				output.Value = true;
				invalidate = false;
			}
			else
			{
				output.Value = false;
			}
		}
		
	}
}
