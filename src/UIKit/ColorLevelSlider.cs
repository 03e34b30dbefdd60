/*
 * Pairs a value editor with a color level preview in a horizontal row. Whenever the editor's value
 * changes, the preview takes the new value first and then the slider raises its own ValueChanged
 * event.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit
{
	public class ColorLevelSlider : StackPanel
	{
		private ValueEditor slider;
		protected ColorLevelControl colorctrl;
		
		public event EventHandler ValueChanged;
		
		public ValueEditor Editor {
			get { return slider; }
		}
		public float Value
		{
			get { return slider.Value; }
			set { slider.Value = value; }
		}
		
		/// <summary>
		/// The default value seeds both the editor and the preview, so they agree before any change
		/// happens.
		/// </summary>
		public ColorLevelSlider(Color4 referenceColor, float defaultvalue) : base(Vector2.Zero, Hud.Base.Layout.Orientation.Horizontal)
		{
			slider = new ValueEditor(120, defaultvalue);
			
			this.colorctrl = new ColorLevelControl();
			
			this.colorctrl.Color = referenceColor;
			this.colorctrl.Value = defaultvalue;
			slider.ValueChanged += this.SliderChanged;
			
			this.AddChildren(true, new IUIElement[]{this.slider, this.colorctrl});
		}
		
		private void SliderChanged(object source, EventArgs args)
		{
			colorctrl.Value = slider.Value;
			
			if(ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}
	}
}
