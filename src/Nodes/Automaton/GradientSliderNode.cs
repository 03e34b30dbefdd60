/*
 * Presents a Slider drawn by a GradientSliderView as a node whose float value goes to the "Output"
 * data source on each evaluation. A "Vertical Alignment" parameter switches the orientation
 * through a change handler. The view's BaseColor and the slider's bounds, padding and width are
 * exposed as properties. The slider value is also the node's serialized content, written back
 * through SerializedContentObject.
 */
using System;
using SeldaVik.Graph.Interface;
using SeldaVik.UIKit;
using SharpDX;
using SeldaVik.API;
using val = SeldaVik.Core.IDataSource<float>;
using ser = SeldaVik.Core.ISerializableContent;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Hud.Base;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton
{
	[RootPatchNode(Name = "GradientSlider",
				   Category = "UI",
				   SystemName = "flt.ui.gradientslider",
				   Header = "Widget")]
	public class GradientSliderNode : BaseRootWidgetNodeInstance<Slider>,ser
    {
	    private val output;
		private INodeParameter<bool> vertical ;
		protected override void Initialized()
		{
			
    	    control = new Slider("", new RectangleF(0, 0, 120, 20),0.4f);
            control.ShowValue = false;
            control.ShowActiveArea = false;

            // The view is built around the slider and then installed as its View. BaseColor is
            // registered on the view, not on the slider.
            var view = new GradientSliderView(control);
            view.ClipToBounds = true;
            control.View = view;
                                
			output = Container.CreateDataSource<float>("Output");
            

			vertical = Container.CreateParameter<bool>("Vertical Alignment", false);
			
			Container.RegisterProperty(view, () => view.BaseColor);
			Container.RegisterProperty(control, () => control.Bounds);
			Container.RegisterProperty(control, () => control.PaddingRectangle,"Inner Padding");
			Container.RegisterProperty(control, () => control.SliderWidth, "Slider Width");

            // Orientation is only updated when this parameter changes. Until then the slider keeps
            // the orientation it was constructed with.
            vertical.ValueChanged += Vertical_ValueChanged;

		}

        void Vertical_ValueChanged(object sender, EventArgs e)
        {
            control.Orientation = (vertical.Value ? Orientation.Vertical : Orientation.Horizontal);
        }

		public override void Evaluate()
		{
		    output.Value = control.Value;
		}

        /// <summary>
        /// Always true, with no backing state.
        /// </summary>
        public bool ApplyPostProperties
        {
            get
            {
                return true;
            }
        }

        public Type SerializedContentType { get {return typeof(float);} }
        public object SerializedContentObject 
        { 
            get 
            {
                return control.Value;    
            } 
            set 
            { 
                // This is an unboxing cast, so the stored object must be a boxed float. A boxed
                // double or int would throw InvalidCastException.
                control.Value = (float)value;
            }
        }
	}
}
