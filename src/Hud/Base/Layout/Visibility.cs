using System.Runtime.InteropServices;

namespace SeldaVik.Hud.Base.Layout
{ 
    /// <summary>
    /// HiddenPreserveLayout keeps the element's space. HiddenCollapseLayout gives it up.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public enum Visibility
    {
        Visible,
        HiddenPreserveLayout,
        HiddenCollapseLayout
    }
}
