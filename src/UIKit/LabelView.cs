/*
 * Draws a Label's text, with an optional background and border. When AutoSize is set, the label is
 * first resized to fit its text.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class LabelView : IElementRenderView<Label>
	{
		private readonly Label label;

		public LabelView(Label label)
		{
			if (label == null)
			{
				throw new ArgumentNullException("slider");
			}
			this.label = label;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			if (label.AutoSize)
			{
				SharpDX.Vector2 textSize = renderer.MeasureText(label.Text, SeldaVik.Hud.Base.Layout.Alignment.MiddleLeft);
				// AutoSize writes back into the label's Bounds during drawing and keeps the
				// top-left corner. Padding is added once per axis, so text 50 wide with Padding 4
				// gives a width of 54.
				label.Bounds = new SharpDX.RectangleF(label.Bounds.X, label.Bounds.Y, textSize.X + label.Padding, textSize.Y + label.Padding);
			}
			SharpDX.RectangleF bounds = label.Bounds;
			if (label.DrawBackGround)
			{
				renderer.FillRectangle(bounds, label.BackgroundBrush);
				// The border is only drawn together with the background.
				if (label.DrawBorder)
				{
					renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
				}
			}
			renderer.DrawText(label.Text, bounds, label.Alignment, label.Brush);
		}
	}
}
