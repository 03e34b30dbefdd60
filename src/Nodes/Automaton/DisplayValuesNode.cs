/*
 * Lists the items of an input list as text rows in a LabelGroup, one item per row. Max Elements
 * caps the row count, and Start Index sets the first item shown. Evaluate rebuilds the grid only
 * when the needed row count or the control's size changes; otherwise it only rewrites the labels.
 * A missing or empty input shows a single "No Input" row.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Hud.Base;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.UIKit;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "DisplayValues", Category = "UI", SystemName = "flt.ui.labelgroupdebug2", AlwaysRun = true, Header = "Widget")]
    [OpenGeneric()]
    public class DisplayValuesNode<T> : BaseRootWidgetNodeInstance<LabelGroup>
    {
        IDataSink<IReadOnlyList<T>> input;
        /// <summary>
        /// lastControlWidth and lastControlHeight keep the size at the last rebuild, so a resize
        /// can be detected and the grid rebuilt.
        /// </summary>
        float lastControlWidth;
        float lastControlHeight;
        INodeParameter<bool> showIndex;
        INodeParameter<int> maxElements;
        INodeParameter<int> valueOffset;

        protected override void Initialized()
        {
            input = Container.CreateDataSink<IReadOnlyList<T>>("Input");
            control = new LabelGroup("", 0, 0, 1, 1);
            Container.RegisterProperty<float>(control, () => control.ControlWidth);
            Container.RegisterProperty<float>(control, () => control.ControlHeight);
            showIndex = Container.CreateParameter("Show Index", true);
            maxElements = Container.CreateParameter("Max Elements", 20);
            valueOffset = Container.CreateParameter("Start Index", 0);

            Container.RegisterProperty<Alignment>(control, () => control.Alignment, "Alignment");
        }

        public override void Evaluate()
        {
            if (input.Value != null && input.Value.Count > 0)
            {
                var collection = input.Value;

                // The row count is the number of items left after the offset, capped by Max
                // Elements. With 50 items, offset 40 and max 20, this gives min(10, 20) = 10 rows.
                var elements = Math.Min(input.Value.Count - valueOffset.Value, maxElements.Value);
                // An offset past the end makes the count negative, for example 50 - 60 = -10, so
                // it is clamped to zero rows.
                elements = Math.Max(elements, 0);

                if (control.RowCount != elements || lastControlWidth != control.ControlWidth
                    || lastControlHeight != control.ControlHeight)
                {
                    lastControlWidth = control.ControlWidth;
                    lastControlHeight = control.ControlHeight;

                    // SetRowColumn runs only here, so labels are not rebuilt on every evaluation.
                    control.SetRowColumn(elements, 1);
                }

                for (int i = 0; i < control.RowCount; ++i)
                {
                    // Row i shows item i + offset, so with offset 40 the first row reads "[40]"
                    // followed by that item's text.
                    var idx = i + valueOffset.Value;
                    if (showIndex.Value)
                        control.SetLabel(i, $"[{idx}]" + collection[idx].ToString());
                    else
                        control.SetLabel(i, collection[idx].ToString());
                }
            }
            else
            { 
                // This check means the "No Input" row is set only on the change into this state.
                if (control.RowCount != 1)
                {
                    control.SetRowColumn(1, 1);
                    control.SetLabel(0, "No Input");
                }
            } 
        }
    }
}
