/*
 * A WinForms form that hosts a render window and, by default, hides instead of closing when the
 * user closes it, so it can be shown again. ExitOnClose takes precedence and ends the application
 * instead. HideWhenFocusLost hides the form when it loses focus. The composition mode chosen at
 * construction decides the extended window style.
 */
using System;
using System.Windows.Forms;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;
using Resource = SharpDX.Direct3D11.Resource;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
    #region RenderWindowForm

    public class RenderWindowForm : Form
    {
        /// <summary>
        /// Used as the whole extended style, and only when CompositionMode is not Disabled.
        /// </summary>
        const int NoRedirect = 0x00200000;
        
        INamed source;

        public bool ExitOnClose { get; set; }
        public bool HideOnClose = true;
        public bool HideWhenFocusLost = false;
        public readonly WindowCompositionMode CompositionMode;
        
        public RenderWindowForm(INamed source, WindowCompositionMode compositionMode)
        {
            this.source = source;
            this.CompositionMode = compositionMode;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // ExitOnClose is checked first and returns before the hide logic, so with it set the
            // close is never cancelled.
            base.OnFormClosing(e);

            if(ExitOnClose)
            {
                Application.Exit();
                return;
            }

            // Only closes started by the user are cancelled. Closes for other reasons, such as
            // application shutdown, still proceed even with HideOnClose set.
            if (e.CloseReason == CloseReason.UserClosing && HideOnClose)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            if (HideWhenFocusLost)
            {
                this.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parameters = base.CreateParams;
                if (this.CompositionMode != WindowCompositionMode.Disabled)
                    parameters.ExStyle = NoRedirect;
                return parameters;
            }
        }
    }

    #endregion
}
