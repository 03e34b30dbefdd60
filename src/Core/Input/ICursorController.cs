/*
 * Cursor control that reads or sets the Vector2 position, reads held modifier keys, and hides or
 * shows the cursor.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface ICursorController
    {
        Vector2 Position { get; set; }
        ModifierKeys ModifierKeys { get; }

        void Hide();
        void Show();
    }
}
