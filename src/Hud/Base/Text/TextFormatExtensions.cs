using SharpDX.DirectWrite;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.Hud.Base.Text
{
	/// <summary>
	/// Extension methods for DirectWrite text formats.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class TextFormatExtensions
	{
		/// <summary>
		/// Sets the horizontal and vertical alignment of a format, or of a layout, from one
		/// alignment value.
		/// </summary>
		public static void ApplyAlignment(this TextFormat textFormat, Alignment alignment)
		{
			textFormat.TextAlignment = ToTextAlignment(alignment.Horizontal());
			textFormat.ParagraphAlignment = ToParagraphAlignment(alignment.Vertical());
		}

		private static TextAlignment ToTextAlignment(HorizontalAlignmnent alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignmnent.Left:
					return TextAlignment.Leading;
				case HorizontalAlignmnent.Center:
					return TextAlignment.Center;
				default:
					return TextAlignment.Trailing;
			}
		}

		private static ParagraphAlignment ToParagraphAlignment(VerticalAlignmnent alignment)
		{
			switch (alignment)
			{
				case VerticalAlignmnent.Top:
					return ParagraphAlignment.Near;
				case VerticalAlignmnent.Center:
					return ParagraphAlignment.Center;
				default:
					return ParagraphAlignment.Far;
			}
		}
	}
}
