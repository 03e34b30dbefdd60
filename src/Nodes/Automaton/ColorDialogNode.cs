/*
 * Wraps a ColorSelectDialog as a graph node. Evaluate publishes the chosen colour on its output on
 * each run. The ISerializableContent members save and restore that colour as a Color4.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;
using SharpDX;
using G = System.Collections.Generic;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "ColorDialog", Category = "UI", SystemName = "flt.ui.colordialog", Header = "Widget")]
    public class ColorDialogNode : BaseRootWidgetNodeInstance<ColorSelectDialog>, ISerializableContent
    {
        IDataSource<Color4> output;

        protected override void Initialized()
        {
            // The dialog starts at black, and that is what the output shows until a colour is
            // chosen or restored.
            control = new ColorSelectDialog("", 0, 0, Color4.Black);
            output = Container.CreateDataSource<Color4>("Color");
        }

        public override void Evaluate()
        {
            output.Value = control.Color;
        }

        public Type SerializedContentType
        {
            get { return typeof(Color4); }
        }

        public object SerializedContentObject
        {
            get 
            {
                return control.Color;
            }
            set
            {
                // The cast throws InvalidCastException if the restored object is not a boxed
                // Color4.
                control.Color = (Color4)value;
            }
        }

        public bool ApplyPostProperties
        {
            get { return false; }
        }
    }
}
