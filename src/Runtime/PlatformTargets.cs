/*
 * Bit flags for target platforms that combine with bitwise OR; for example, WindowsDesktop | UWP
 * is 0x05.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [Flags]
    [ComVisible(false)] // not visible to COM components
    public enum PlatformTargets
    {
        None = 0x00,
        WindowsDesktop = 0x01,
        Android = 0x02,
        UWP = 0x04,
    }

}
