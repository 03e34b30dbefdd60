/*
 * Passes a quit request from whoever resolves this object to the QuitRequested handlers, which
 * FlareApplication answers by disposing itself.
 */
using System;

namespace SeldaVik.Player.Composition
{
    public sealed class ApplicationQuitRequest
    {
        public void RequestQuit() 
        {
            QuitRequested?.Invoke(this, EventArgs.Empty);        
        }
        public event EventHandler QuitRequested;
    }
}
