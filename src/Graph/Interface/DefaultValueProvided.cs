using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Data provider that provides fixed data. Use this to bind simple strings
    /// or numbers.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    [ComVisible(false)]
    public class DefaultValueProvided<T> : SeldaVik.API.ISinkDataProvider<T>
    {
        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        private readonly T value;

        public DefaultValueProvided(T value)
        {
            this.value = value;
        }

        #region ISinkDataProvider<T> Members

        public T Value
        {
            get { return this.value; }
        }

        #endregion
    }
}
