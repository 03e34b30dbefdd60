/*
 * Hands the control to a FormsTouchHandler and receives its down, move and up callbacks, which
 * keep a table of active contacts by pointer id up to date before being relayed to the listeners.
 * AllTouches exposes that table as a copied list. Dispose calls ReleaseHandle on the handler and
 * clears listeners and contacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SeldaVik.UIKit.Windows;

namespace SeldaVik.Core.Input.Devices
{
    /// <summary>
    /// Forwards the touch and pen contacts of one Windows Forms control to the attached listeners,
    /// and keeps the state of every contact that is down.
    /// </summary>
    [ComVisible(false)]
    public sealed class WindowsFormsPointerDevice : IPointerDevice, IDisposable
    {
        private readonly FormsTouchHandler touchHandler;
        private readonly List<IPointerListener> listeners = new List<IPointerListener>();
        private readonly Dictionary<int, PointerStateEventArgs> touches = new Dictionary<int, PointerStateEventArgs>();

        public WindowsFormsPointerDevice(Control control)
        {
            touchHandler = new FormsTouchHandler(control, OnPointerDown, OnPointerMove, OnPointerUp);
        }

        public IReadOnlyList<Tuple<int, PointerStateEventArgs>> AllTouches
        {
            get { return touches.Select(t => Tuple.Create(t.Key, t.Value)).ToList(); }
        }

        public IDisposable AttachListener(IPointerListener listener)
        {
            listeners.Add(listener);
            return new DelegateDisposable(() => listeners.Remove(listener));
        }

        private void OnPointerDown(PointerStateEventArgs args)
        {
            // The indexer overwrites, so a second down for an id still held replaces the stored
            // args instead of throwing.
            touches[args.Id] = args;
            foreach (var listener in listeners.ToArray()) listener.PointerDown(args);
        }

        private void OnPointerMove(PointerStateEventArgs args)
        {
            // Moves are recorded only for ids already down, but every move is still passed on to
            // the listeners.
            if (touches.ContainsKey(args.Id)) touches[args.Id] = args;
            foreach (var listener in listeners.ToArray()) listener.PointerMove(args);
        }

        private void OnPointerUp(PointerStateEventArgs args)
        {
            // Remove returns false for an unknown id, and the listeners still receive the up.
            touches.Remove(args.Id);
            foreach (var listener in listeners.ToArray()) listener.PointerUp(args);
        }

        public void Dispose()
        {
            touchHandler.ReleaseHandle();
            listeners.Clear();
            touches.Clear();
        }
    }
}
