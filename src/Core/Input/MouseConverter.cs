/*
 * Maps WinForms mouse events to the engine's MouseStateEventArgs, reducing the set of pressed
 * buttons to a single MouseButton.
 */
using System.Windows.Forms;

namespace SeldaVik.Core.Input
{
    public static class MouseConverter
    {
        public static MouseButton GetMouseButton(this MouseButtons buttons)
        {
            // This uses equality, not a flag test, so a combination such as Left | Right maps to
            // None rather than to either button.
            if (buttons == MouseButtons.Left) return MouseButton.Left;
            else if (buttons == MouseButtons.Right) return MouseButton.Right;
            else if (buttons == MouseButtons.Middle) return MouseButton.Middle;
            return MouseButton.None;
        }

        public static MouseStateEventArgs AsMouseState(this MouseEventArgs e)
        {
            return MouseStateEventArgs.FromRoot(e.X,
                                                e.Y,
                                                e.Button.GetMouseButton(),
                                                e.Clicks);
        }
    }
}
