/*
 * Wraps a MinMaxSlider widget as a graph node whose output is the value of the slider held inside
 * it, copied to a float "Output" data source on each Evaluate. A "Vertical" parameter switches the
 * control between vertical and horizontal orientation whenever the parameter changes. The same
 * inner slider value is saved and restored as a float through ISerializableContent.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "SliderMinMax", Category = "UI",
        SubCategory = "", SystemName = "flt.ui.advslider", Header = "Widget")]
    public class SliderMinMaxNode : BaseRootWidgetNodeInstance<MinMaxSlider>, ISerializableContent
    {
        IDataSource<float> output;
        INodeParameter<bool> orientation;

        public bool ApplyPostProperties => true;

        protected override void Initialized()
        {
            output = Container.CreateDataSource<float>("Output");

            control = new MinMaxSlider("", Vector2.Zero);
            orientation = Container.CreateParameter("Vertical", false);

            // Orientation is not set here, so it stays at the control's default until this
            // parameter changes.
            orientation.ValueChanged += Orientation_ValueChanged;
        }

        private void Orientation_ValueChanged(object sender, EventArgs e)
        {
            control.Orientation = orientation.Value ? Hud.Base.Layout.Orientation.Vertical : Hud.Base.Layout.Orientation.Horizontal;
        }

        public override void Evaluate()
        {
            output.Value = control.Slider.Value;
        }

        public Type SerializedContentType => typeof(float);

        public object SerializedContentObject
        {
            get => control.Slider.Value;
            // The stored object must be a boxed float; any other boxed type, such as an int,
            // throws InvalidCastException.
            set => control.Slider.Value = (float)value;
        }
    }
}
