using SeldaVik.Core;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// A type converter whose behaviour can be tuned through parameters.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IConfigurableTypeConverter : ITypeConverter
    {
        /// <summary>
        /// Parameter should be interpreted closely in the context of the current patch file /
        /// node.
        /// </summary>
        IEnumerable<IParameter> Parameters { get; }
    }
}
