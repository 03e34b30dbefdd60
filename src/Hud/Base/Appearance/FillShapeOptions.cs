/*
 * Fill brush for HUD shapes, given either as a custom color or as a preset.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Appearance
{
    [StructLayout(LayoutKind.Explicit)]
    [ComVisible(false)] // not visible to COM components
    public struct FillShapeOptions
    {
        [FieldOffset(0)]
        public BrushKind Kind;

        /// <summary>
        /// Color and Preset overlap at offset 4; Kind (Preset or Custom) tells which of the two is
        /// meant.
        /// </summary>
        [FieldOffset(4)]
        public Color4 Color;

        [FieldOffset(4)]
        public BrushPreset Preset;
    }
}
