using SeldaVik.API;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Data provider that only provides null values.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    [ComVisible(false)]
    public class NullValueProvider<T> : ISinkDataProvider<T>
    {
        #region ISinkDataProvider Members

        /// <summary>
        /// Returns null for reference types and zero or false for value types.
        /// </summary>
        public T Value
        {
            get { return default(T); }
        }

        #endregion
    }
}
