/*
 * Sprite draw ordering. NoSorting is value 0 and the default.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public enum SpriteSortMode {
        NoSorting, BackToFront, FrontToBack
    }
}
