using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Fill colour for a shape: the theme brush FillBrush, or CustomFillColor when UseCustomColor is set.
    /// </summary>
    [ComVisible(false)]
    public struct FillShapeOptions
    {
        public bool UseCustomColor;
        public eCustomBrush FillBrush;
        public Color4 CustomFillColor;

        public static FillShapeOptions Preset(eCustomBrush brush)
        {
            return new FillShapeOptions { FillBrush = brush };
        }
    }
}
