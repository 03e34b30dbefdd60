using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
    [ComVisible(false)]
    public class PushQueues<TItem>
    {
        /// <summary>
        /// Starts with 10 slots, matching the default of elementCount.
        /// </summary>
        PushQueue<TItem> queue = new PushQueue<TItem>(10, default(TItem));

        /// <summary>
        /// Pushes item into a queue
        /// </summary>
        /// <param name="input">Input</param>
        /// <param name="append">Pushes item</param>
        /// <param name="elementCount">Amount of elements to hold in the array</param>
        /// <param name="reset">Resets the queue</param>
        /// <returns>An array of items</returns>
        [Operator]
        [Metadata("flt.library.base.generics.pushqueue", "PushQueue", "Generic",
            Author = "Seldavik",
            Help = "Pushes item into a queue")]
        public System.Collections.Generic.IReadOnlyList<TItem> PushQueue(TItem input, bool append,
            int elementCount = 10, bool reset = false)
        {
            // A change in elementCount rebuilds the queue and drops its contents; the push is
            // skipped that frame even if append is true.
            if (queue.Data.Length != elementCount || reset)
            {
                queue = new PushQueue<TItem>(elementCount, default(TItem));
            }
            else if (append)
            {
                queue.Push(input);
            }

            // The internal array is returned directly, so consumers see later pushes.
            return queue.Data;
        }
    }
}
