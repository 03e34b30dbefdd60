using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// The struct constraint means the held value is a copy, so later changes to the input do not
    /// alter it.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class Clone<TItem> where TItem : struct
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
        [Metadata("flt.library.base.generics.clone", "Clone", "Generic",
            SubCategory = "Cloneable",
            Author = "Seldavik",
            Help = "Keeps an item from it's last value")]
        public TItem Apply(TItem input, bool doKeep = true, bool keepOnFirst = true)
        {
            // On the first call keepOnFirst forces a capture, so the output is never left at
            // default(TItem) when doKeep starts false.
            if ((first && keepOnFirst) || doKeep)
            {
                lastItem = input;
            }

            // The first flag is cleared after every call, so keepOnFirst only matters on the very
            // first evaluation.
            first = false;

            return lastItem;
        }
    }

    /// <summary>
    /// The Enabled flow-control pin decides whether this runs, so the body just passes the input
    /// through.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class Block
    {
        /// <summary>
        /// Passes an item through, unless the enabled pin is set to false (classes only)
        /// </summary>
        /// <param name="input">Input</param>
        /// <returns>The recieved value</returns>
        [Operator]
        [FlowControl("Enabled", true)]
        [Metadata("flt.library.base.generics.blocknull", "Block", "Generic",
            SubCategory = "",
            Author = "Seldavik",
            Help = "Keeps an item from it's last value")]
        public TItem Apply<TItem>(TItem input) where TItem : class
        {
            return input;
        }
    }
}
