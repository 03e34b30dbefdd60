/*
 * Wraps a Slider widget as a graph node that copies the slider's value to a float "Output" data
 * source on each Evaluate, and draws it with a HueSliderView in place of its default view.
 * Initialized builds the control and view, creates the output and a "Vertical Alignment"
 * parameter, exposes bounds, inner padding and slider width as editable properties, and subscribes
 * to the parameter to switch orientation. The slider value is also saved and restored as a float
 * through ISerializableContent.
 */
using System;
using System.Linq.Expressions;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "HueSlider", Category = "UI", SystemName = "flt.ui.hueslider", Header = "Widget")]
    public class HueSliderNode : BaseRootWidgetNodeInstance<Slider>, ISerializableContent
    {
        IDataSource<float> output;
        INodeParameter<bool> vertical;

        protected override void Initialized()
        {
            this.control = new Slider("", new RectangleF(0, 0, 120, 20), 0.4f);
            // The value readout and active-area drawing are switched off; the HueSliderView
            // assigned below renders the control.
            this.control.ShowValue = false;
            this.control.ShowActiveArea = false;

            var view = new HueSliderView(control);
            this.control.View = view;

            output = Container.CreateDataSource<float>("Output");
            vertical = Container.CreateParameter("Vertical Alignment", false);

            Container.RegisterProperty(control, () => control.Bounds);
            Container.RegisterProperty(control, () => control.PaddingRectangle, "Inner Padding");
            Container.RegisterProperty(control, () => control.SliderWidth, "Slider Width");


            // Orientation changes only when this event fires, so the control keeps its default
            // orientation until the parameter changes.
            vertical.ValueChanged += Vertical_ValueChanged;
        }

        private void Vertical_ValueChanged(object sender, EventArgs e)
        {
            this.control.Orientation = vertical.Value ? Hud.Base.Layout.Orientation.Vertical : Hud.Base.Layout.Orientation.Horizontal; 
        }

        public override void Evaluate()
        {
            // The output picks up slider moves only when Evaluate runs.
            output.Value = control.Value;
        }

        public bool ApplyPostProperties => true;

        public Type SerializedContentType => typeof(float);

        public object SerializedContentObject
        {
            get => control.Value;
            // Unboxing needs a boxed float, so a boxed double such as 0.5 throws
            // InvalidCastException here.
            set => control.Value = (float)value;
        }
    }
}
