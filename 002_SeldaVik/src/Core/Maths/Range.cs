using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// A minimum and a maximum value, both open to change.
    /// </summary>
    [ComVisible(false)]
    public struct Range<T>
    {
        public T MinimumValue;
        public T MaximumValue;
    }
}
