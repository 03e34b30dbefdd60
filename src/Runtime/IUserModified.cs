using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Tracks whether the user has changed a value.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IUserModified
    {
        bool IsModified { get; }

        /// <summary>
        /// Returns an action rather than performing the reset itself.
        /// </summary>
        Action ResetUserData();
    }
}
