using System;
using System.Windows.Forms;

namespace SeldaVik.UIKit {
	/// <summary>
	/// Represents a label - text shader - view for a <see cref="DebugLabel"/>.
	/// </summary>
	public class DebugLabelView : IElementRenderView<DebugLabel> {

		private readonly DebugLabel debugLabel;

		/// <summary>
		/// Contructs a new <see cref="DebugLabelView"/> using the specified <see cref="DebugLabel"/>.
		/// </summary>
		/// <param name="debugLabel">Text component</param>
		public DebugLabelView(DebugLabel debugLabel) {
			if (debugLabel == null) {
				throw new ArgumentNullException("debugLabel");
			}
			this.debugLabel = debugLabel;
		}

		#region IElementRenderView<Label> Members

		/// <summary>
		/// Draws the label with specified values.
		/// </summary>
		/// <param name="renderer">Target renderer</param>
		public void Draw(IFlareUIRenderer renderer) {
			// Bounds is copied before the auto-size below, so a resize shows from the next draw
			// on.
			var bounds = debugLabel.Bounds;

			// Null text is measured and drawn as an empty string.
			var text = debugLabel.Text ?? "";

			if (debugLabel.AutoSize) {
				var measured = renderer.MeasureText(text, Hud.Base.Layout.Alignment.MiddleLeft);
				measured.X = Math.Max(measured.X, debugLabel.MinimumWidth);
				measured.Y = Math.Max(measured.Y, debugLabel.MinimumHeight);
				// Applied after the minimum, so MaxWidth wins over MinimumWidth. Zero or less
				// means no limit.
				if (debugLabel.MaxWidth > 0) {
					measured.X = Math.Min(measured.X, debugLabel.MaxWidth);
				}

				// Padding is added once to each dimension, not once per side.
				debugLabel.Resize(measured.X + debugLabel.Padding, measured.Y + debugLabel.Padding);
			}

			if (debugLabel.DrawBackGround) {
				renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);
				renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
			}

			renderer.DrawText(text, bounds, debugLabel.TextAlignment, debugLabel.Brush);
		}

		#endregion
	}
}
