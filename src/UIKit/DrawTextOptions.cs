using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Text colour. BrushKind.Default uses the theme text brush, Preset the theme brush FillBrush,
    /// Color the CustomFillColor.
    /// </summary>
    [ComVisible(false)]
    public struct DrawTextOptions
    {
        public BrushKind BrushKind;
        public eCustomBrush FillBrush;
        public Color4 CustomFillColor;
    }
}
