/*
 * An ICursorController that does nothing: position reads as zero, writes are discarded, no
 * modifiers are reported, and Hide and Show have no effect.
 */
using SharpDX;

namespace SeldaVik.Core.Input
{
    public sealed class NullCursorController : ICursorController
    {
        public Vector2 Position { get { return Vector2.Zero; } set { } }

        public ModifierKeys ModifierKeys { get { return SeldaVik.Core.Input.ModifierKeys.None; } }

        public void Hide()
        { }

        public void Show()
        { }
    }
}
