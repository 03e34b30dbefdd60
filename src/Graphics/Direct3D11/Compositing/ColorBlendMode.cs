/*
 * Nine colour blend operations for compositing layers, with Normal as value 0 and the default.
 */
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public enum ColorBlendMode {
        Normal, Additive, Subtract, Multiply, Screen, Darken, Lighten, Exclusion, Overlay
    }
}
