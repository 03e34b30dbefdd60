using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Press, Toggle and Bang are the possible behaviours of a bool input.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum BoolBehaviour
    {
        Press,
        Toggle,
        Bang
    }
}
