/*
 * Passes a non-empty spread through unchanged, and otherwise returns a one-element spread holding
 * the caller's default value.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Collections.Spreads
{
    [ServiceImporter]
    [ComVisible(false)]
    public class DefaultIfempty<TItem>
    {
        /// <summary>
        /// This one spread is reused for every empty input, so each such call overwrites slot 0 and
        /// all returned defaults are the same object.
        /// </summary>
        private Spread<TItem> defaultSpread = new Spread<TItem>(1);

        [Metadata(
            "flt.library.collections.generic.defaultifempty",
            "DefaultIfEmpty",
            "Collections",
            SubCategory = "Generic",
            Author = "jdoe",
            HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public Spread<TItem> DefaultEmpty(Spread<TItem> input, TItem defaultValue)
        {
            // A non-empty input is handed back as the same object.
            if (input.SliceCount > 0)
                return input;

            defaultSpread[0] = defaultValue;
            return defaultSpread;
        }
    }
}
