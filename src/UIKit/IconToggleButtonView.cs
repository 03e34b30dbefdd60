/*
 * Draws a toggle button as a background rectangle with a selected fill over its active area when
 * on, and an icon glyph picked by the toggle's value.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class IconToggleButtonView : IElementRenderView<ToggleButton>
	{
		private readonly ToggleButton control;

		private readonly string onChar;

		private readonly string offChar;

		/// <summary>
		/// With one glyph both states show the same icon, so only the selected fill tells on from
		/// off.
		/// </summary>
		public IconToggleButtonView(ToggleButton control, string c)
			: this(control, c, c)
		{
		}

		public IconToggleButtonView(ToggleButton control, string onChar, string offChar)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
			this.onChar = onChar;
			this.offChar = offChar;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			if (control.IsVisible)
			{
				SharpDX.RectangleF bounds = control.Bounds;
				SharpDX.RectangleF activeArea = control.ActiveArea;
				renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);
				if (control.Value)
				{
					// The SelectedBrush fill is drawn only when the toggle is on, and the glyph
					// goes in the active area.
					renderer.FillRectangle(activeArea, control.SelectedBrush);
				}
				// The glyph is drawn after the selected fill so it stays on top; no border is
				// drawn.
				renderer.DrawIcon(control.Value ? onChar : offChar, activeArea, eCustomBrush.WidgetText);
			}
		}
	}
}
