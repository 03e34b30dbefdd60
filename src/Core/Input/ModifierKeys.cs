using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Lists modifier keys that affect mouse behavior if the user is holding them while clicking the mouse.
    /// </summary>
    [ComVisible(false)]
    [Flags]
    public enum ModifierKeys
    {
        /// <summary>
        /// Indicates that no modifier key was held down.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates that SHIFT was held down.
        /// </summary>
        Shift = 1,

        /// <summary>
        /// Indicates that CONTROL was held down.
        /// </summary>
        Control = 2,

        /// <summary>
        /// Indicates that ALT was held down.
        /// </summary>
        Alt = 4
    }
}
