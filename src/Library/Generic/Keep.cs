using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// Because TItem is a struct, the held value is a copy that later inputs cannot change.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class Keep<TItem> where TItem : struct
    {
        bool first = true;
        TItem lastItem;

        /// <summary>
        /// Keeps an item from it's last value (structs only)
        /// </summary>
        /// <param name="input">Input</param>
        /// <param name="doKeep">Determines if we update our keep</param>
        /// <param name="keepOnFirst">Determines if forcefully sets our value on first frame</param>
        /// <returns>The held value</returns>
        [Operator]
        [Slicewise(false)]
        [Metadata("flt.library.base.generics.keep", "Keep", "Generic",
            SubCategory = "Cloneable",
            Author = "Seldavik",
            Help = "Keeps an item from it's last value (structs only)")]
        public TItem Apply(TItem input, bool doKeep = true, bool keepOnFirst = true)
        {
            // On the first call keepOnFirst forces a capture even if doKeep is false, so the
            // output starts from a real input.
            if ((first && keepOnFirst) || doKeep)
            {
                lastItem = input;
            }

            // Cleared after every call, so the forced first capture happens only once.
            first = false;

            return lastItem;
        }
    }
}
