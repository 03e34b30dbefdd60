/*
 * Keyboard callbacks for a preview before key down, key down, key press and key up.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IKeyboardListener
    {
        void PreviewKeyDown(KeyStateEventArgs args);
        void KeyDown(KeyStateEventArgs args);
        void KeyPress(KeyPressStateEventArgs args);
        void KeyUp(KeyStateEventArgs args);
    }
}
