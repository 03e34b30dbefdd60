/*
 * Holds the two widget styles and answers colour requests from the one picked by
 * SwitchWidgetContext. The background colour is kept as a separate copy so its alpha can be
 * changed and later restored from the style.
 */
using SharpDX;

namespace SeldaVik.UIKit.D2D.Settings
{
	/// <summary>
	/// Colours of the named brushes, taken from the widget style of the current context: the
	/// default style outside a patch, the patch style inside one.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RenderBrushes
	{
		private readonly WidgetRenderStyle defaultStyle = WidgetRenderStyle.Default;
		private readonly WidgetRenderStyle patchStyle = WidgetRenderStyle.Patch;
		/// <summary>
		/// Both are set by SwitchWidgetContext, which the constructor calls, so neither is unset
		/// after construction.
		/// </summary>
		private WidgetRenderStyle renderStyle;
		private Color4 background;

		public RenderBrushes()
		{
			SwitchWidgetContext(false);
		}

		public WidgetRenderStyle RenderStyle
		{
			get { return renderStyle; }
		}

		public bool InPatch { get; private set; }

		public void SwitchWidgetContext(bool inPatch)
		{
			InPatch = inPatch;
			renderStyle = inPatch ? patchStyle : defaultStyle;
			// Switching context resets the background copy, dropping any alpha set by
			// SetBackBrushAlpha.
			background = renderStyle.Background;
		}

		/// <summary>
		/// Changes only the alpha of the background until RestoreBackBrush.
		/// </summary>
		public void SetBackBrushAlpha(float alpha)
		{
			// Color4 is a struct, so only the copy changes and the style's Background stays as it
			// is.
			background.Alpha = alpha;
		}

		public void RestoreBackBrush()
		{
			background = renderStyle.Background;
		}

		public Color4 GetColor(eCustomBrush brush)
		{
			switch (brush)
			{
				case eCustomBrush.WidgetBackground:
					// Only the background comes from the copy; every other brush is read from the
					// style on each call.
					return background;
				case eCustomBrush.WidgetBorder:
					return renderStyle.Border;
				case eCustomBrush.WidgetForeground:
					return renderStyle.Foreground;
				case eCustomBrush.WidgetLine:
					return renderStyle.Line;
				case eCustomBrush.WidgetControlPoint:
					return renderStyle.ControlPoint;
				case eCustomBrush.WidgetText:
					return renderStyle.Text;
				case eCustomBrush.WidgetInvertedText:
					return renderStyle.InvertedText;
				case eCustomBrush.WidgetSelectionBackGround:
					return renderStyle.SelectionBackGround;
				case eCustomBrush.WidgetFocusedBackGround:
					return renderStyle.FocusBackground;
				case eCustomBrush.WidgetWarning:
					return renderStyle.Warning;
				case eCustomBrush.WidgetError:
					return renderStyle.Error;
				case eCustomBrush.WidgetHover:
					return renderStyle.HoverBackground;
				case eCustomBrush.WidgetBackgroundLight:
					return renderStyle.BackgroundLight;
				case eCustomBrush.WidgetFocusedBorder:
					return renderStyle.FocusedBorderColor;
				default:
					// A brush with no case here gives fully transparent black.
					return new Color4(0, 0, 0, 0);
			}
		}
	}
}
