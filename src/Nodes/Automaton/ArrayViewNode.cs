/*
 * Shows a window of a float list in an ArrayViewer widget, starting at a chosen index. Initialized
 * builds the parameters, the viewer and the input sink. A change to Max Elements resizes the
 * viewer through its event handler. Evaluate then passes the list and start index in on each run.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "ArrayView", Category = "UI", SystemName = "flt.automaton.arrayview", Header = "Widget", AlwaysRun = true)]
    public class ArrayViewNode : BaseRootWidgetNodeInstance<ArrayViewer<float>>
    {
        INodeParameter<int> index;
        INodeParameter<int> maxElements;
        IDataSink<IReadOnlyList<float>> input;

        protected override void Initialized()
        {
            // The default of 32 is also the viewer's starting element count, since the constructor
            // reads this value.
            maxElements = Container.CreateParameter<int>("Max Elements", 32);
            maxElements.ValueChanged += MaxElements_ValueChanged;

            index = Container.CreateParameter<int>("Index", 0);
            control = new ArrayViewer<float>(maxElements.Value);
            // Each element is shown rounded to four decimals, so 3.14159265 is displayed as
            // "3.1416".
            control.Formatter = x => Math.Round(x, 4).ToString();
            input = Container.CreateDataSink<IReadOnlyList<float>>("Input");
        }

        private void MaxElements_ValueChanged(object sender, EventArgs e)
        {
            // Only this handler resizes the viewer after construction; Evaluate never touches
            // ElementCount.
            control.ElementCount = maxElements.Value;
        }

        public override void Evaluate()
        {
            // With no input, the viewer keeps showing the last list it was given.
            if (input.Value != null)
            {
                control.Data = input.Value;
                control.StartElement = index.Value;
            }
        }
    }
}
