/*
 * Closes the generic stack panel over IUIElement, so callers get a panel whose constructors pass
 * an origin and default orientation straight to the base.
 */
namespace SeldaVik.UIKit
{
    using System.Runtime.InteropServices;

    using SharpDX;

    using SeldaVik.Hud.Base.Layout;

    /// <summary>
    /// Represents <see cref="StackPanel{UIElement}"/>.
    /// </summary>
    [ComVisible(false)]
    public class StackPanel : StackPanel<IUIElement>
    {
        public StackPanel(Vector2 origin, Orientation defaultOrientation = Orientation.Horizontal)
            : base(origin, defaultOrientation)
        {
        }

        /// <summary>
        /// Chains to the origin constructor with Vector2.Zero, so a panel built without an origin
        /// starts at (0, 0).
        /// </summary>
        public StackPanel(Orientation defaultOrientation = Orientation.Horizontal)
            : this(Vector2.Zero, defaultOrientation)
        {
        }
    }
}
