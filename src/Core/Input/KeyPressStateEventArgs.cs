using System;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// This EventArgs is mainly for legacy controls that need the WinFormsKeyPress Event.
    /// </summary>
    public class KeyPressStateEventArgs : EventArgs
    {
        /// <summary>
        /// The translated character, so it takes Shift and the keyboard layout into account, unlike
        /// the key code.
        /// </summary>
        public readonly char KeyChar;

        public KeyPressStateEventArgs(char keyChar)
        {
            KeyChar = keyChar;
        }
    }
}
