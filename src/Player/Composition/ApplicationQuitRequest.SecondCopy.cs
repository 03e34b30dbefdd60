/*
 * Raises QuitRequested with empty event arguments when RequestQuit is called, letting subscribers
 * shut the application down; with no subscribers the call does nothing.
 */
namespace SeldaVik.Player.Composition
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class ApplicationQuitRequest
    {
        public event EventHandler QuitRequested;

        public void RequestQuit()
        {
            if (QuitRequested != null)
            {
                QuitRequested(this, EventArgs.Empty);
            }
        }
    }
}
