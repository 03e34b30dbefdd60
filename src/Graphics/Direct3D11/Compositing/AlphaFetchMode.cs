/*
 * Alpha source choices for compositing. Static is value 0 and the default.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
    public enum AlphaFetchMode {
        Static, Previous, Self
    }
}
