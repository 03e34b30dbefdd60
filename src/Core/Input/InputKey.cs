using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Values equal the virtual-key codes of System.Windows.Forms.Keys, which KeyConverter casts
    /// from and to.
    /// </summary>
    [ComVisible(false)]
    public enum InputKey
    {
        None = 0,
        Back = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Delete = 46,
        A = 65,
        C = 67,
        V = 86,
        X = 88,
        Y = 89,
        Z = 90,
    }
}
