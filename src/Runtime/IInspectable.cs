using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Parameters exposed for inspection.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IInspectable
    {
        IReadOnlyList<IParameter> Parameters { get; }
    }
}
