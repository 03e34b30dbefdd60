/*
 * Shows a 40-by-40 color swatch that, when clicked, opens the platform color dialog seeded with
 * the current color. An accepted pick is assigned through Color, so ColorChanged fires only on a
 * real change, while DialogOk fires on every acceptance.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Hud.Base.Controls;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ColorSelectDialog : BangButton
	{
	    private SharpDX.Color4 color;

	    public SharpDX.Color4 Color
		{
		    get { return color; }
		    set
		    {
		        if (color != value)
		        {
		            color = value;
                    if (ColorChanged != null) ColorChanged(this, EventArgs.Empty);
		        }
		    }
		}

		public event EventHandler ColorChanged;
		public event EventHandler DialogOk;
		
		public ColorSelectDialog (string name, float x, float y, SharpDX.Color4 defaultColor) 
		{
			Name = name;
			this.SetBounds(x, y, 40f, 40f);
			// Writes the field directly, so the initial color raises no ColorChanged.
			this.color = defaultColor;
		}

		protected override void OnClicked()
		{
			OSManager.GetColorDialog().ShowDialog (color, Dialog);
		}

		private void Dialog(bool b, SharpDX.Color4 s)
		{
		    // A cancelled dialog leaves the color unchanged and raises neither event.
		    if (b)
		    {
		        Color = s;
                if (DialogOk != null) DialogOk.Invoke(this, EventArgs.Empty);
		    }
		}

		protected override void OnDraw(IFlareUIRenderer renderer) 
		{
			renderer.FillRectangle (Bounds, Color);
			// The focused swatch uses the focus border brush and width, and any other swatch uses
			// the normal widget border.
			if (InteractionContext.Keyboard.FocusedElement == this) renderer.DrawRectangle (Bounds, eCustomBrush.WidgetFocusedBorder, renderer.CurrentStyle.FocusedBorderWidth);
			else renderer.DrawRectangle (Bounds, eCustomBrush.WidgetBorder, renderer.CurrentStyle.BorderWidth);
		}
	}
}
