using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Where a command came from.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum CommandSourceOrigin
    {
        Load,
        Editor,
        Network,
        Runtime
    }
}
