using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Values equal those of System.Windows.Input.Key, which KeyConverter casts from and to.
    /// </summary>
    [ComVisible(false)]
    public enum InputKey
    {
        None = 0,
        Back = 2,
        Tab = 3,
        Return = 6,
        Escape = 13,
        Space = 18,
        Left = 23,
        Up = 24,
        Right = 25,
        Down = 26,
        Delete = 32,
        A = 44,
        C = 46,
        V = 65,
        X = 67,
        Y = 68,
        Z = 69,
    }
}
