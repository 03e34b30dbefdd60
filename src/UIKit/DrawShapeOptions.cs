using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Outline colour and width for a shape. BrushKind.Default uses the theme border brush, Preset
    /// the theme brush FillBrush, Color the CustomFillColor; BorderWidth counts only with UseCustomWidth.
    /// </summary>
    [ComVisible(false)]
    public struct DrawShapeOptions
    {
        public BrushKind BrushKind;
        public eCustomBrush FillBrush;
        public Color4 CustomFillColor;
        public bool UseCustomWidth;
        public float BorderWidth;

        public static DrawShapeOptions Default
        {
            get { return new DrawShapeOptions { BrushKind = BrushKind.Default }; }
        }
    }
}
