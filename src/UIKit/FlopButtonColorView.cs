using System;
using SharpDX;

namespace SeldaVik.UIKit {
	/// <summary>
	/// Represents a background provider for a <see cref="FlopButton"/> that also
	/// shows a color;
	/// </summary>
	public class FlopButtonColorView : IElementRenderView<FlopButton> {
		/// <summary>
        /// Target control
        /// </summary>
		private readonly FlopButton control;
		/// <summary>
        /// Fill shape options
        /// </summary>
		private FillShapeOptions fillOptions;
		/// <summary>
        /// inner fill shape options
        /// </summary>
		private FillShapeOptions fillOptionsInner;
		/// <summary>
        /// Draw shape options
        /// </summary>
		private DrawShapeOptions drawOptions;

		/// <summary>
		/// Gets or sets the color of the flop button.
		/// </summary>
		public Color4 Color;

		/// <summary>
		/// Constructs a new <see cref="FlopButtonColorView"/>.
		/// </summary>
		/// <param name="control"></param>
		public FlopButtonColorView(FlopButton control) {
			if (control == null) {
				throw new ArgumentNullException("control");
			}
			this.control = control;

			// The outer fill uses a theme brush, while the inner fill uses the custom Color.
			fillOptions.UseCustomColor = false;
			drawOptions = DrawShapeOptions.Default;
			fillOptionsInner.UseCustomColor = true;
		}


		#region IElementRenderView<Button> Members

		/// <summary>
		/// Draws the <see cref="FlopButtonColorView"/>.
		/// </summary>
		/// <param name="renderer"></param>
		public void Draw(IFlareUIRenderer renderer) {
			if (control.IsVisible) {
				var bounds = control.Bounds;
				// When Value is false the outer fill uses the None brush.
				fillOptions.FillBrush = control.Value ? eCustomBrush.WidgetBackgroundLight : eCustomBrush.None; ;

				renderer.FillRectangle(ref bounds, ref fillOptions);

				var innerBounds = control.Bounds;
				// Insets 5 on every side. Example: a 40 by 20 button gets a 30 by 10 colour
				// swatch.
				innerBounds.Inflate(-5, -5);
				fillOptionsInner.CustomFillColor = Color;
				renderer.FillRectangle(ref innerBounds, ref fillOptionsInner);

				// The border is drawn last so it lies over both fills.
				renderer.DrawRectangle(ref bounds, ref drawOptions);
			}
		}

		#endregion
	}
}
