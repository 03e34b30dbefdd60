/*
 * A UIRootControl that, after its own handling, passes each mouse, wheel and keyboard event on to
 * one root UI element, so that this element receives input even when nothing else routes it there.
 */
using SeldaVik.Core.Input;
using System.Windows.Forms;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FormsMainControl : UIRootControl
    {
        // Root element to bubble events that might not get attached otherwise
        private readonly IUIElement rootElement;

        /// <summary>
        /// The root element is stored without a null check and must not be null, since every
        /// forwarded event calls it.
        /// </summary>
        public FormsMainControl(Control control, IUIElement rootElement) : base(control)
        {
            this.rootElement = rootElement;
        }

        public override void KeyDown(KeyStateEventArgs args)
        {
            // Each override runs the base handler first and then the root element. The base
            // methods in UIRootControl are empty, so the root element is the only receiver that
            // does anything.
            base.KeyDown(args);
            rootElement.KeyDown(args);
        }

        public override void KeyPress(KeyPressStateEventArgs args)
        {
            base.KeyPress(args);
            rootElement.KeyPress(args);
        }

        public override void KeyUp(KeyStateEventArgs args)
        {
            base.KeyUp(args);
            rootElement.KeyUp(args);
        }

        public override void MouseClick(MouseStateEventArgs args)
        {
            base.MouseClick(args);
            rootElement.MouseClick(args);
        }

        public override void MouseDown(MouseStateEventArgs args)
        {
            base.MouseDown(args);
            rootElement.MouseDown(args);

        }

        public override void MouseMove(MouseStateEventArgs args)
        {
            base.MouseMove(args);
            rootElement.MouseMove(args);
        }

        public override void MouseUp(MouseStateEventArgs args)
        {
            base.MouseUp(args);
            rootElement.MouseUp(args);
        }

        public override void MouseWheel(MouseWheelStateEventArgs args)
        {
            base.MouseWheel(args);
            rootElement.MouseWheel(args);

        }

        public override void PreviewKeyDown(KeyStateEventArgs args)
        {
            base.PreviewKeyDown(args);
            rootElement.PreviewKeyDown(args);
        }

    }
}
