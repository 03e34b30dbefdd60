/*
 * A swatch that fills its bounds with the public Color field and outlines them with the widget
 * border brush. Its size defaults to 20 by 20 and its colour to black.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ColorDisplayControl : SingleControlBase
	{
		// Fields
		public Color4 Color;

		// Methods
		public ColorDisplayControl(string name, float x, float y) : this(name, x, y, Color4.Black)
		{
		}

		public ColorDisplayControl(string name, float x, float y, Color4 defaultcolor) : this(name, x, y, 20f, 20f, defaultcolor)
		{
		}

		public ColorDisplayControl(string name, float x, float y, float w, float h, Color4 defaultcolor)
		{
			this.Color = defaultcolor;
			base.Name = name;
			this.SetBounds(x, y, w, h);
		}

		protected override void OnDraw(IFlareUIRenderer renderer)
		{
			// The fill is drawn first so that the border drawn next stays visible on top.
			renderer.FillRectangle(base.Bounds, this.Color);
			renderer.DrawRectangle(base.Bounds, eCustomBrush.WidgetBorder);
		}
	}
}
