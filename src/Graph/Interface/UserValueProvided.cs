using SeldaVik.API;
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Data provider that holds a value which can be set by the user.
    /// </summary>
    /// <typeparam name="T">Insert the type of the value that is provided by this provider e.g. float, int and so on</typeparam>
    [ComVisible(false)]
    public class UserValueProvided<T> : ISinkDataProvider<T>, SeldaVik.Core.IDataSource<T>
    {

        /// <summary>
        /// Value can change after construction through its setter, which is what separates this
        /// from DefaultValueProvided.
        /// </summary>
        T value;

        public UserValueProvided(T value)
        {
            this.value = value;
        }

        #region ISinkDataProvider<T> Members

        public T Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        #endregion




        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string Name
        {
            get { return "";
            }
        }
    }
}
