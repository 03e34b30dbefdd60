// Stand-in for SharpDX.Windows (SharpDX.Desktop), which no package registry serves:
// RenderLoop with the members the player calls, over Windows Forms.
using System;
using System.Windows.Forms;

namespace SharpDX.Windows
{
    /// <summary>Runs a callback on each idle pass of the message loop while a form is open.</summary>
    public static class RenderLoop
    {
        public delegate void RenderCallback();

        /// <summary>Shows the form and calls renderCallback whenever the message queue is empty, until the form closes.</summary>
        public static void Run(Control form, RenderCallback renderCallback, bool useApplicationDoEvents = false)
        {
            if (form == null)
                throw new ArgumentNullException("form");
            if (renderCallback == null)
                throw new ArgumentNullException("renderCallback");

            bool closed = false;
            form.Disposed += (sender, e) => closed = true;
            var asForm = form as Form;
            if (asForm != null)
                asForm.FormClosed += (sender, e) => closed = true;

            form.Show();
            while (!closed && !form.IsDisposed)
            {
                Application.DoEvents();
                if (closed || form.IsDisposed)
                    break;
                renderCallback();
            }
        }
    }
}
