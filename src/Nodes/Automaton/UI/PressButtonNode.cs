using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "PressButton", Category = "UI", SystemName = "flt.ui.pressbutton", Header = "Widget")]
    public class PressButtonNode : BaseRootWidgetNodeInstance<SeldaVik.UIKit.PressButton>
    {
        IDataSource<Boolean> output;
        Boolean invalidate;

        protected override void Initialized()
        {
            control = new SeldaVik.UIKit.PressButton("", 0, 0, false);

            output = Container.CreateDataSource<Boolean>("Output");
        }

        public override void Evaluate()
        {
            // Output is only rewritten while invalidate is set or the press state differs; otherwise it keeps its last value.
            if (invalidate || output.Value != control.IsPressed)
            {
                output.Value = control.IsPressed;
                invalidate = false;
            }
        }
    }
}
