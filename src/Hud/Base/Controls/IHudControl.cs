/*
 * A HUD control that listens to the mouse, is told when it gains or loses focus, and has settable
 * bounds.
 */
using SeldaVik.Core.Input;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Controls
{
    [ComVisible(false)] // not visible to COM components
    public interface IHudControl : IMouseListener
    {
        void GotFocus();

        void FocusLost();

        RectangleF Bounds { get; set; }
    }
}
