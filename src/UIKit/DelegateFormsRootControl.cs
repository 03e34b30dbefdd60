/*
 * Connects a Windows Forms control to a RootControl. The control's mouse, wheel, keyboard and
 * focus events, and the pointer callbacks of a FormsTouchHandler, become calls on that
 * RootControl. RootControl is built with delegate listeners that point back at private forwarders
 * near the end of the class, and each forwarder passes its arguments to whichever listener field
 * is current. The With methods replace those fields and return this, so they can be chained after
 * the constructor. The forwarders read the field at call time, so a replacement takes effect
 * without rebuilding RootControl.
 */
using SeldaVik.Core.Input;
using SeldaVik.UIKit.Windows;
using System;
using System.Windows.Forms;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Represents the UI handler to manage rendering and input events.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DelegateFormsRootControl : IDisposable
    {
        private RootControl rootControl;

        /// <summary>
        /// The control whose events are subscribed, kept so that Dispose can remove the same
        /// handlers and so that MouseDown can give it focus.
        /// </summary>
        private Control control;
        private FormsTouchHandler touchHandler;

        public RootControl RootControl
        {
            get { return rootControl; }
        }

        /// <summary>
        /// Targets of the private forwarders below. They start as null-object listeners, and
        /// passing null to a With method puts a null-object listener back, so the forwarders never
        /// call through a null field.
        /// </summary>
        private IMouseListener mouseListener;
        private IKeyboardListener keyboardListener;
        private IMouseWheelListener wheelListener;
        private IPointerListener pointerListener;

        /// <summary>
        /// Public field, true by default and read on every MouseDown; when set, a mouse press first
        /// gives the control keyboard focus.
        /// </summary>
        public bool FocusOnClick;

        public DelegateFormsRootControl WithMouseListener(IMouseListener mouseListener)
        {
            if (mouseListener != null)
                this.mouseListener = mouseListener;
            else
                this.mouseListener = new NullMouseListener();

            return this;
        }

        public DelegateFormsRootControl WithMouseWheelListener(IMouseWheelListener mouseWheelListener)
        {
            if (mouseWheelListener != null)
                this.wheelListener = mouseWheelListener;
            else
                wheelListener = new NullMouseWheelListener();

            return this;
        }

        public DelegateFormsRootControl WithKeyboardListener(IKeyboardListener keyboardListener)
        {
            if (keyboardListener != null)
                this.keyboardListener = keyboardListener;
            else
                this.keyboardListener = new NullKeyboardListener();

            return this;
        }

        public DelegateFormsRootControl WithPointerListener(IPointerListener pointerListener)
        {
            if (pointerListener != null)
                this.pointerListener = pointerListener;
            else
                this.pointerListener = new NullPointerListener();

            return this;
        }

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="control">Control instance</param>
        public DelegateFormsRootControl(Control control)
        {
            mouseListener = new NullMouseListener();
            keyboardListener = new NullKeyboardListener();
            wheelListener = new NullMouseWheelListener();
            pointerListener = new NullPointerListener();

            FocusOnClick = true;

            // A null control throws ArgumentNullException before any handler is attached or
            // RootControl is built.
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this.control = control;
            // The touch handler reports pointer down, move and up through three callbacks, which
            // pass the pointer arguments to RootControl with no Forms event conversion.
            this.touchHandler = new FormsTouchHandler(control,
                                                        ControlPointerDown,
                                                        ControlPointerMove,
                                                        ControlPointerUp);
            // Each delegate listener given to RootControl wraps private methods of this class.
            // When RootControl calls out to its listeners, the call lands in those forwarders and
            // from there in the current listener fields.
            rootControl = new RootControl(
                            new DelegateMouseListener(
                                MouseDown,
                                MouseMove,
                                MouseUp,
                                MouseClick
                            ),
                            new DelegateMouseWheelListener(MouseWheel),
                            new DelegateKeyboardListener(
                                PreviewKeyDown,
                                KeyDown,
                                KeyPress,
                                KeyUp
                            ),
                            new DelegatePointerListener(
                                PointerDown,
                                PointerMove,
                                PointerUp
                            )
                        );


            // Each handler added here is removed again in Dispose, so any new event subscription
            // needs a matching removal there.
            this.control.MouseDown += ControlMouseDown;
            this.control.MouseMove += ControlMouseMove;
            this.control.MouseUp += ControlMouseUp;
            this.control.MouseClick += this.ControlMouseClick;
            this.control.MouseWheel += this.ControlMouseWheel;
            this.control.MouseDoubleClick += this.ControlMouseDoubleCLick;
            this.control.PreviewKeyDown += ControlPreviewKeyDown;
            this.control.KeyDown += ControlKeyDown;
            this.control.KeyPress += ControlKeyPress;
            this.control.KeyUp += ControlKeyUp;

            this.control.LostFocus += ControlLostFocus;
            this.control.GotFocus += ControlGotFocus;
        }

        /// <summary>
        /// A double click reaches RootControl as an ordinary MouseClick; no separate double-click
        /// signal exists.
        /// </summary>
        private void ControlMouseDoubleCLick(object sender, MouseEventArgs e)
        {
            rootControl.MouseClick(MouseConverter.AsMouseState(e));
        }

        private void ControlMouseClick(object sender, MouseEventArgs e)
        {
            rootControl.MouseClick(MouseConverter.AsMouseState(e));
        }

        private void ControlGotFocus(object sender, EventArgs e)
        {
            // Both gaining and losing Windows focus clear the UI's keyboard focus, with a signal,
            // and any mouse capture, so no element keeps input state across a focus change.
            InteractionContext.Keyboard.ReleaseFocus(sendSignal: true);
            InteractionContext.Mouse.ReleaseCapture();
        }

        private void ControlLostFocus(object sender, EventArgs e)
        {
            InteractionContext.Keyboard.ReleaseFocus(sendSignal: true);
            InteractionContext.Mouse.ReleaseCapture();
        }

        private void ControlMouseWheel(object sender, MouseEventArgs e)
        {
            // The cursor position goes in as a Vector2 together with the raw Forms Delta, which is
            // normally a multiple of 120 per wheel notch.
            rootControl.MouseWheel(new MouseWheelStateEventArgs(new SharpDX.Vector2(e.X, e.Y), e.Delta));
        }

        private void ControlMouseDown(object sender, MouseEventArgs e)
        {
            // If the control was not focused yet, focusing first lets the GotFocus release of
            // keyboard focus and mouse capture happen before RootControl sees the press rather
            // than after it.
            if (FocusOnClick) { control.Focus(); }

            rootControl.MouseDown(MouseConverter.AsMouseState(e));
        }

        private void ControlMouseMove(object sender, MouseEventArgs e)
        {
            rootControl.MouseMove(MouseConverter.AsMouseState(e));
        }

        private void ControlMouseUp(object sender, MouseEventArgs e)
        {
            rootControl.MouseUp(MouseConverter.AsMouseState(e));
            // After every mouse release the shared cursor is made visible again, whatever the
            // handlers set during the press.
            InteractionContext.Mouse.Visible = true;
        }

        private void ControlPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // With an overlay attached, Escape only detaches it and the preview is not forwarded.
            // KeyDown for the same key is not cancelled here and still reaches ControlKeyDown.
            if (rootControl.HasOverlay && e.KeyCode == Keys.Escape)
            {
                rootControl.DetachOverlay();
                return;
            }
            rootControl.PreviewKeyDown(KeyConverter.GetKeyState(e));
        }

        private void ControlKeyDown(object sender, KeyEventArgs e)
        {
            var args = KeyConverter.GetKeyState(e);
            rootControl.KeyDown(args);
            // The flag is read after RootControl has handled KeyDown, so a listener that sets
            // RemoveKeyPress stops Forms from raising KeyPress for this keystroke.
            e.SuppressKeyPress = args.RemoveKeyPress;
        }

        private void ControlKeyPress(object sender, KeyPressEventArgs e)
        {
            rootControl.KeyPress(new KeyPressStateEventArgs(e.KeyChar));
        }

        private void ControlKeyUp(object sender, KeyEventArgs e)
        {
            rootControl.KeyUp(KeyConverter.GetKeyState(e));
        }

        private void ControlPointerDown(PointerStateEventArgs args)
        {
            rootControl.PointerDown(args);
        }

        private void ControlPointerMove(PointerStateEventArgs args)
        {
            rootControl.PointerMove(args);
        }

        private void ControlPointerUp(PointerStateEventArgs args)
        {
            rootControl.PointerUp(args);
        }


        /// <summary>
        /// Targets of the delegate listeners built in the constructor; each one forwards to its
        /// listener field as it is at call time.
        /// </summary>
        private void MouseClick(MouseStateEventArgs args)
        {
            mouseListener.MouseClick(args);
        }

        private void MouseDown(MouseStateEventArgs args)
        {
            mouseListener.MouseDown(args);
        }

        private void MouseMove(MouseStateEventArgs args)
        {
            mouseListener.MouseMove(args);
        }

        private void MouseUp(MouseStateEventArgs args)
        {
            mouseListener.MouseUp(args);
        }

        private void MouseWheel(MouseWheelStateEventArgs args)
        {
            wheelListener.MouseWheel(args);
        }

        private void PreviewKeyDown(KeyStateEventArgs args)
        {
            keyboardListener.PreviewKeyDown(args);
        }

        private void KeyDown(KeyStateEventArgs args)
        {
            keyboardListener.KeyDown(args);
        }

        private void KeyPress(KeyPressStateEventArgs args)
        {
            keyboardListener.KeyPress(args);
        }

        private void KeyUp(KeyStateEventArgs args)
        {
            keyboardListener.KeyUp(args);
        }

        private void PointerDown(PointerStateEventArgs args)
        {
            pointerListener.PointerDown(args);
        }

        private void PointerMove(PointerStateEventArgs args)
        {
            pointerListener.PointerMove(args);
        }

        private void PointerUp(PointerStateEventArgs args)
        {
            pointerListener.PointerUp(args);
        }

        /// <summary>
        /// Removes every Forms event handler the constructor added, so the control no longer
        /// references this instance; a second call only repeats removals that change nothing.
        /// </summary>
        public void Dispose()
        {
            this.control.MouseDown -= this.ControlMouseDown;
            this.control.MouseMove -= this.ControlMouseMove;
            this.control.MouseUp -= this.ControlMouseUp;
            this.control.MouseWheel -= this.ControlMouseWheel;
            this.control.MouseClick -= this.ControlMouseClick;
            this.control.MouseDoubleClick -= this.ControlMouseDoubleCLick;
            this.control.PreviewKeyDown -= this.ControlPreviewKeyDown;
            this.control.KeyDown -= this.ControlKeyDown;
            this.control.KeyPress -= this.ControlKeyPress;
            this.control.KeyUp -= this.ControlKeyUp;
            this.control.LostFocus -= this.ControlLostFocus;
            this.control.GotFocus -= this.ControlGotFocus;
        }
    }
}
