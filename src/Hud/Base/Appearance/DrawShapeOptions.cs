/*
 * Stroke settings for HUD outline drawing: a stroke width and a brush given either as a custom
 * color or as a preset.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Appearance
{
    [StructLayout(LayoutKind.Explicit)]
    [ComVisible(false)] // not visible to COM components
    public struct DrawShapeOptions
    {
        [FieldOffset(0)]
        public float StrokeWidth;

        [FieldOffset(4)]
        public BrushKind Kind;

        /// <summary>
        /// Color and Preset share offset 8, so writing one overwrites the other; Kind tells which
        /// of the two is meant.
        /// </summary>
        [FieldOffset(8)]
        public Color4 Color;

        [FieldOffset(8)]
        public BrushPreset Preset;
    }
}
