using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// The role the application runs in.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum AppMode
    {
        Standalone,
        Server,
        Client,
        Collaborator,
        Embedded
    }
}
