using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// A named, categorised value. ValueChanged fires when it changes.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IParameter
    {
        string Category { get; set; }
        string Name { get; }
        Type ParameterType { get; }

        event EventHandler ValueChanged;
    }

    [ComVisible(false)] // not visible to COM components
    public interface IParameter<T> : IParameter
    {
        /// <summary>
        /// Typed access to the value. ParameterType reports the same type as T.
        /// </summary>
        T Value { get; set; }
    }
}
