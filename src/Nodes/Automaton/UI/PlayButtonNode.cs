/*
 * Turns clicks on a play-styled bang button into a one-evaluation pulse. The click handler sets a
 * flag, and the next Evaluate outputs true and clears it, while every other evaluation outputs
 * false. The view's size and icon color are exposed as properties.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "Play", Category = "UI", SystemName = "flt.ui.bangplay", Header = "Widget")]
    public class PlayButtonNode : BaseRootWidgetNodeInstance<SeldaVik.UIKit.BangButton>
    {
        IDataSource<Boolean> output;
        Boolean invalidate;

        protected override void Initialized()
        {
            control = new SeldaVik.UIKit.BangButton();
            var view = new SeldaVik.UIKit.BangButtonPlayView(control);
            Container.RegisterProperty(view, () => view.Size);
            Container.RegisterProperty(view, () => view.IconColor, "Icon Color");
            control.View = view;
            control.Clicked += Control_Clicked;

            output = Container.CreateDataSource<Boolean>("Output");
        }

        private void Control_Clicked(object sender, EventArgs e)
        {
            invalidate = true;
        }

        public override void Evaluate()
        {
            if (invalidate)
            {
                output.Value = true;
                invalidate = false;
                // Returning here keeps the output true for exactly this evaluation. Several clicks
                // before one evaluation collapse into a single pulse.
                return;
            }
            output.Value = false;
        }
    }
}
