// Stand-in for the render loop of SharpDX.Desktop (namespace SharpDX.Windows), which no package
// registry serves here: only the members the player calls, run on the Windows Forms message pump.
using System;
using System.Windows.Forms;

namespace SharpDX.Windows
{
    public delegate void RenderCallback();

    public static class RenderLoop
    {
        /// <summary>
        /// Shows the control and calls the callback once per pass of the message pump, until the
        /// control is disposed.
        /// </summary>
        public static void Run(Control form, RenderCallback renderCallback, bool useApplicationDoEvents = false)
        {
            if (form == null) throw new ArgumentNullException(nameof(form));
            if (renderCallback == null) throw new ArgumentNullException(nameof(renderCallback));

            form.Show();
            while (!form.IsDisposed)
            {
                Application.DoEvents();
                if (form.IsDisposed) break;
                renderCallback();
            }
        }
    }
}
