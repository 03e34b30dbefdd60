/*
 * Hands out native window handles as IntPtr and takes them back.
 */
using System;

namespace SeldaVik.Core.Application
{
    public interface IWindowProvider
    {
        IntPtr AcquireWindow();
        void ReleaseWindow(IntPtr window);
    }
}
