/*
 * Four listener types, one for each of the mouse, wheel, keyboard and pointer listener interfaces,
 * all with empty method bodies.
 */
namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Listeners that ignore every event, standing in where no listener is set.
    /// </summary>
    public sealed class NullMouseListener : IMouseListener
    {
        public void MouseDown(MouseStateEventArgs args)
        { }

        public void MouseMove(MouseStateEventArgs args)
        { }

        public void MouseUp(MouseStateEventArgs args)
        { }

        public void MouseClick(MouseStateEventArgs args)
        { }
    }

    public sealed class NullMouseWheelListener : IMouseWheelListener
    {
        public void MouseWheel(MouseWheelStateEventArgs args)
        { }
    }

    public sealed class NullKeyboardListener : IKeyboardListener
    {
        /// <summary>
        /// Nothing here touches the arguments, so a NullKeyboardListener attached to
        /// WindowsFormsKeyboardDevice never sets RemoveKeyPress and never suppresses a KeyPress.
        /// </summary>
        public void PreviewKeyDown(KeyStateEventArgs args)
        { }

        public void KeyDown(KeyStateEventArgs args)
        { }

        public void KeyPress(KeyPressStateEventArgs args)
        { }

        public void KeyUp(KeyStateEventArgs args)
        { }
    }

    public sealed class NullPointerListener : IPointerListener
    {
        /// <summary>
        /// Attaching one still takes a place in a device's listener list and is called on every
        /// event, to no effect.
        /// </summary>
        public void PointerDown(PointerStateEventArgs args)
        { }

        public void PointerMove(PointerStateEventArgs args)
        { }

        public void PointerUp(PointerStateEventArgs args)
        { }
    }
}
