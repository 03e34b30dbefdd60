/*
 * Wraps a Windows Forms Control and re-raises its mouse, keyboard, pointer, focus, size and
 * drag-and-drop events as engine events, with engine argument types and this wrapper as sender.
 * The constructor subscribes to all of them and creates keyboard, mouse and pointer device objects
 * over the same control. Dispose unsubscribes and disposes the keyboard and mouse devices. Besides
 * forwarding, the handlers keep shared state: the list of held keys, the current modifier keys,
 * the last mouse state, hover and an accumulated wheel count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SeldaVik.Core.Input.Devices;
using SharpDX;

namespace SeldaVik.Core.Input
{
    public class FlareControl : IDisposable
    {
        private readonly Control control;
        private WindowsFormsKeyboardDevice keyboardDevice;
        private WindowsFormsMouseDevice mouseDevice;
        private WindowsFormsPointerDevice pointerDevice;

        private DelegatePointerListener pointerListener;
        private IDisposable pointerListenerHandle;
        /// <summary>
        /// Holds the keys currently down: a key is added on key down and removed on key up. The
        /// Contains checks keep it free of duplicates when key down is raised again for a key that
        /// is still held.
        /// </summary>
        private List<InputKey> pressedKeys = new List<InputKey>();

        public FlareControl(Control control)
        {
            if (control == null) throw new ArgumentNullException("control");

            this.control = control;

            // Every attachment runs in the constructor, so the control raises engine events as
            // soon as this object exists. Dispose reverses each of the six.
            AttachMouseEvents();
            AttachKeyboardEvents();
            AttachPointerEvents();
            AttachFocusEvents();
            AttachSizeEvents();
            AttachDragEvents();
        }

        /// <summary>
        /// Reading Handle makes Windows Forms create the underlying window if it does not exist
        /// yet.
        /// </summary>
        public IntPtr ControlHandle { get { return control.Handle; } }

        public void Dispose()
        {
            DetachSizeEvents();
            DetachFocusEvents();
            DetachMouseEvents();
            DetachKeyboardEvents();
            DetachPointerEvents();
            DetachDragEvents();
        }

        #region Drag and Drop
        public event EventHandler<DragDropStateEventArgs> DragEnter;
        public event EventHandler<DragDropStateEventArgs> DragOver;
        public event EventHandler<DragDropStateEventArgs> DragDrop;
        public event EventHandler DragLeave;

        private void AttachDragEvents()
        {
            control.DragEnter += OnDragEnter;
            control.DragOver += OnDragOver;
            control.DragDrop += OnDragDrop;
            control.DragLeave += OnDragLeave;
            // Without AllowDrop the control raises none of the drag events above, so setting it is
            // what makes these handlers reachable.
            control.AllowDrop = true;
        }

        private void DetachDragEvents()
        {
            control.DragEnter -= OnDragEnter;
            control.DragOver -= OnDragOver;
            control.DragDrop -= OnDragDrop;
            control.DragLeave -= OnDragLeave;
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Handlers choose a drop effect by setting args.Operation. It is read back after they
            // run and written to e.Effect, which tells Windows whether the drop is accepted. With
            // no subscriber, Operation stays None and the effect becomes None.
            var args = e.AsDragDropState(control);
            if (DragEnter != null) DragEnter(this, args);

            e.Effect = args.Operation.GetEffectFromOperation();
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            var args = e.AsDragDropState(control);
            if (DragOver != null) DragOver(this, args);

            e.Effect = args.Operation.GetEffectFromOperation();
        }

        /// <summary>
        /// The drop itself needs no effect written back, so any operation a handler sets here is
        /// not read.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            var args = e.AsDragDropState(control);
            if (DragDrop != null) DragDrop(this, args);
        }

        private void OnDragLeave(object sender, EventArgs e)
        {
            if (DragLeave != null) DragLeave(this, EventArgs.Empty);
        }
        #endregion

        #region Focus
        public event EventHandler Focus;
        public event EventHandler LostFocus;

        public bool HasFocus { get { return control.Focused; } }

        private void AttachFocusEvents()
        {
            control.GotFocus += OnFocus;
            control.LostFocus += OnLoseFocus;
        }

        private void DetachFocusEvents()
        {
            control.GotFocus -= OnFocus;
            control.LostFocus -= OnLoseFocus;
        }

        private void OnFocus(object sender, EventArgs e)
        {
            if (Focus != null) Focus(this, e);
        }

        private void OnLoseFocus(object sender, EventArgs e)
        {
            // Key-up messages go to the focused window, so a key released after focus is lost may
            // never be reported here. Clearing the held keys and modifiers stops such keys from
            // staying in PressedKeys.
            pressedKeys.Clear();
            ModifierKeys = ModifierKeys.None;
            if (LostFocus != null) LostFocus(this, e);
        }
        #endregion

        #region Keyboard
        public event EventHandler<KeyStateEventArgs> PreviewKeyDown;
        public event EventHandler<KeyStateEventArgs> KeyDown;
        public event EventHandler<KeyStateEventArgs> KeyUp;
        public event EventHandler<KeyPressStateEventArgs> KeyPress;

        public IKeyboardDevice KeyboardDevice{ get{ return keyboardDevice; } }

        /// <summary>
        /// Refreshed from the WinForms modifier flags on every preview key down, key down and key
        /// up, and reset to None when focus is lost.
        /// </summary>
        public ModifierKeys ModifierKeys { get; private set; }
        public IReadOnlyList<InputKey> PressedKeys { get { return pressedKeys; } }

        private void AttachKeyboardEvents()
        {
            keyboardDevice = new WindowsFormsKeyboardDevice(control);

            control.PreviewKeyDown += OnPreviewKeyDown;
            control.KeyDown += OnKeyDown;
            control.KeyUp += OnKeyUp;
            control.KeyPress += OnKeyPress;
        }

        private void DetachKeyboardEvents()
        {
            keyboardDevice.Dispose();
            
            control.PreviewKeyDown -= OnPreviewKeyDown;
            control.KeyDown -= OnKeyDown;
            control.KeyUp -= OnKeyUp;
            control.KeyPress -= OnKeyPress;
        }
        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // PreviewKeyDown arrives before KeyDown for the same key. Both record the key, and the
            // Contains check stops the second call from adding a duplicate.
            ModifierKeys = e.Modifiers.GetModifierKeys();
            if (!pressedKeys.Contains(e.KeyCode.AsInputKey()))
                pressedKeys.Add(e.KeyCode.AsInputKey());

            if(PreviewKeyDown != null)
            {
                var args = e.GetKeyState();
                PreviewKeyDown(this, args);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            ModifierKeys = e.Modifiers.GetModifierKeys();
            if (!pressedKeys.Contains(e.KeyCode.AsInputKey()))
                pressedKeys.Add(e.KeyCode.AsInputKey());

            if (KeyDown != null)
            {
                var args = e.GetKeyState();
                KeyDown(this, args);
                // A handler that sets RemoveKeyPress suppresses the KeyPress event WinForms would
                // raise for this key. With no subscribers, SuppressKeyPress is left untouched.
                e.SuppressKeyPress = args.RemoveKeyPress;
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            ModifierKeys = e.Modifiers.GetModifierKeys();
            // The Contains guard covers a key released without a recorded down, such as one
            // pressed before the control got focus.
            if (pressedKeys.Contains(e.KeyCode.AsInputKey()))
                pressedKeys.Remove(e.KeyCode.AsInputKey());

            if (KeyUp != null)
            {
                var args = e.GetKeyState();
                KeyUp(this, args);
            }
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (KeyPress != null)
            {
                // Only the character is passed on, because the WinForms KeyPress arguments carry
                // no key code or modifiers.
                var args = new KeyPressStateEventArgs(e.KeyChar);
                KeyPress(this, args);
            }
        }
        #endregion

        #region Mouse
        public event EventHandler<MouseStateEventArgs> MouseDown;
        public event EventHandler<MouseStateEventArgs> MouseMove;
        public event EventHandler<MouseStateEventArgs> MouseUp;
        public event EventHandler<MouseWheelStateEventArgs> MouseWheel;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;

        public IMouseDevice MouseDevice { get { return mouseDevice; } }

        /// <summary>
        /// True between the control's MouseEnter and MouseLeave.
        /// </summary>
        public bool MouseHover { get; private set; }
        /// <summary>
        /// The down, move and up handlers set this before raising, so a handler reading this
        /// property gets the same object it receives as its argument. It stays null until the first
        /// such event.
        /// </summary>
        public MouseStateEventArgs LastMouseState { get; private set; }
        /// <summary>
        /// Counts wheel events by sign only: each event adds +1, -1 or 0, whatever the size of
        /// e.Delta. A fast scroll that delivers a delta of 240 in one event adds 1, while the event
        /// args still carry 240. This class never resets it.
        /// </summary>
        public int WheelDelta { get; private set; }

        private void AttachMouseEvents()
        {
            // The device object is created here and disposed in DetachMouseEvents, which ties its
            // lifetime to this wrapper.
            mouseDevice = new WindowsFormsMouseDevice(control);
            
            control.MouseDown += OnMouseDown;
            control.MouseMove += OnMouseMove;
            control.MouseUp += OnMouseUp;
            control.MouseWheel += OnMouseWheel;
            control.MouseEnter += OnMouseEnter;
            control.MouseLeave += OnMouseLeave;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            MouseHover = false;
            if (MouseLeave != null) MouseLeave(this, EventArgs.Empty);
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            MouseHover = true;
            if (MouseEnter != null) MouseEnter(this, EventArgs.Empty);
        }

        private void DetachMouseEvents()
        {
            mouseDevice.Dispose();

            control.MouseDown -= OnMouseDown;
            control.MouseMove -= OnMouseMove;
            control.MouseUp -= OnMouseUp;
            control.MouseWheel -= OnMouseWheel;
            control.MouseEnter -= OnMouseEnter;
            control.MouseLeave -= OnMouseLeave;
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            LastMouseState = e.AsMouseState();
            if (MouseDown != null) MouseDown(this, LastMouseState);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            LastMouseState = e.AsMouseState();
            if (MouseMove != null) MouseMove(this, LastMouseState);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            LastMouseState = e.AsMouseState();
            if (MouseUp != null) MouseUp(this, LastMouseState);
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            WheelDelta += Math.Sign(e.Delta);
            if (MouseWheel != null)
            {
                // The raw delta is forwarded, not the sign added to WheelDelta above.
                var mouseWheelArgs = new MouseWheelStateEventArgs(new Vector2(e.X, e.Y), e.Delta);
                MouseWheel(this, mouseWheelArgs);
            }
        }
        #endregion

        #region Pointer
        public event EventHandler<PointerStateEventArgs> PointerDown;
        public event EventHandler<PointerStateEventArgs> PointerMove;
        public event EventHandler<PointerStateEventArgs> PointerUp;

        public IPointerDevice PointerDevice { get { return pointerDevice; } }

        private void AttachPointerEvents()
        {
            // Pointer input does not come from control events. The pointer device delivers it
            // through a delegate listener whose three callbacks re-raise it on this object.
            pointerDevice = new WindowsFormsPointerDevice(control);
            pointerListener = new DelegatePointerListener(RaisePointerDown, RaisePointerMove, RaisePointerUp);

            // The returned handle is kept so that DetachPointerEvents can unsubscribe by disposing
            // it.
            pointerListenerHandle = pointerDevice.AttachListener(pointerListener);
        }

        private void RaisePointerDown(PointerStateEventArgs args)
        {
            if (PointerDown != null) PointerDown(this, args);
        }

        private void RaisePointerMove(PointerStateEventArgs args)
        {
            if (PointerMove != null) PointerMove(this, args);
        }

        private void RaisePointerUp(PointerStateEventArgs args)
        {
            if (PointerUp != null) PointerUp(this, args);
        }

        private void DetachPointerEvents()
        {
            pointerListenerHandle.Dispose();
        }
        #endregion

        #region Size
        public event EventHandler Resized;

        /// <summary>
        /// Size of the client area, excluding borders, converted to a float size.
        /// </summary>
        public Size2F Size { get { return new Size2F(control.ClientSize.Width, control.ClientSize.Height); } }

        private void AttachSizeEvents()
        {
            control.Resize += OnResize;
        }

        private void DetachSizeEvents()
        {
            control.Resize -= OnResize;
        }

        private void OnResize(object sender, EventArgs e)
        {
            // Forwards the original EventArgs rather than a new one, with this wrapper as sender.
            if (Resized != null) Resized(this, e);
        }
        #endregion
    }
}
