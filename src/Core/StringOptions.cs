using System;

namespace SeldaVik.Core
{
    /// <summary>
    /// This structure represents a pair of options for a string in an enumerable.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class StringOptions
    {
        /// <summary>
        /// Runs the delegate on every call, so the list of choices can differ between calls.
        /// </summary>
        public Tuple<string, string>[] GetChoices() 
        {
            return this.getItemFunc();
        }

        public Func<Tuple<string, string>[]> GetItemDelegate
        {
            get 
            {
                return this.getItemFunc;
            }
        }

        /// <summary>
        /// The delegate is stored as given and only invoked when choices are requested.
        /// </summary>
        public StringOptions(Func<Tuple<string, string>[]> getItemFunc)
        {
            this.getItemFunc = getItemFunc;
        }

        private readonly Func<Tuple<string, string>[]> getItemFunc;
    }
}
