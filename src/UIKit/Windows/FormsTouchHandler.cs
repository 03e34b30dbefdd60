/*
 * Hooks a Windows Forms control's window to catch pointer down, update and up messages. Each one
 * is decoded into an id, a primary flag and a client-space position, then passed to one of three
 * callbacks. Every message, handled or not, then goes on to the control's own window procedure, so
 * the control still gets its normal input.
 */
using System;
using System.Windows.Forms;
using SeldaVik.Core.Input;
using SharpDX;

namespace SeldaVik.UIKit.Windows
{
    /// <summary>
    /// Listens to the Windows pointer messages of a control (touch and pen) and reports each
    /// contact as a pointer event in the control's client coordinates.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class FormsTouchHandler : NativeWindow
    {
        private const int WM_POINTERUPDATE = 0x0245;
        private const int WM_POINTERDOWN = 0x0246;
        private const int WM_POINTERUP = 0x0247;
        private const int POINTER_MESSAGE_FLAG_PRIMARY = 0x2000;

        private readonly Control control;
        private readonly Action<PointerStateEventArgs> pointerDown;
        private readonly Action<PointerStateEventArgs> pointerMove;
        private readonly Action<PointerStateEventArgs> pointerUp;

        public FormsTouchHandler(Control control,
            Action<PointerStateEventArgs> pointerDown,
            Action<PointerStateEventArgs> pointerMove,
            Action<PointerStateEventArgs> pointerUp)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            this.control = control;
            this.pointerDown = pointerDown;
            this.pointerMove = pointerMove;
            this.pointerUp = pointerUp;

            // An existing handle is hooked at once. Whenever the control creates a handle, now or
            // later, HandleCreated hooks it, and HandleDestroyed unhooks it so no dead handle
            // stays assigned.
            if (control.IsHandleCreated)
            {
                AssignHandle(control.Handle);
            }
            control.HandleCreated += (s, e) => AssignHandle(control.Handle);
            control.HandleDestroyed += (s, e) => ReleaseHandle();
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_POINTERDOWN:
                    Raise(pointerDown, ref m);
                    break;
                case WM_POINTERUPDATE:
                    Raise(pointerMove, ref m);
                    break;
                case WM_POINTERUP:
                    Raise(pointerUp, ref m);
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The low word of wParam is the pointer id and its high word the message flags; lParam
        /// holds the screen position.
        /// </summary>
        private void Raise(Action<PointerStateEventArgs> handler, ref Message m)
        {
            long wParam = m.WParam.ToInt64();
            long lParam = m.LParam.ToInt64();
            // For example, wParam 0x20000005 gives id 5, and after the shift the flags are 0x2000,
            // so the contact is primary.
            int id = (int)(wParam & 0xFFFF);
            bool isPrimary = ((wParam >> 16) & POINTER_MESSAGE_FLAG_PRIMARY) != 0;
            // Each coordinate is cast to short so that positions left of or above the primary
            // screen, which arrive as negative 16-bit values, keep their sign before the screen
            // point becomes a client point.
            var client = control.PointToClient(new System.Drawing.Point((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF)));
            handler(new PointerStateEventArgs(id, isPrimary, new Vector2(client.X, client.Y)));
        }
    }
}
