using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Returns the converter for a given instance.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface ITypeConvertible
    {
        ITypeConverter GetConverter(object instance);
    }
}
