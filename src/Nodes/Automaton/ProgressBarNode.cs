/*
 * Drives a ProgressBar widget from a float input.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "ProgressBar", Category = "UI", SystemName = "flt.automaton.ui.progressbar", Header = "Widget", AlwaysRun = true)]
    public class ProgressBarNode : BaseRootWidgetNodeInstance<ProgressBar>
    {
        IDataSink<float> input;

        protected override void Initialized()
        {
            input = Container.CreateDataSink<float>("Input");
            control = new ProgressBar();
        }

        public override void Evaluate()
        {
            // The bar gets a delegate rather than a number, so it reads the current input whenever
            // it calls it; assigning the delegate again each run replaces the previous one.
            control.Value = () => input.Value;
        }
    }
}
