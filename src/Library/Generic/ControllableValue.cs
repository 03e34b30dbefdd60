using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    /// <summary>
    /// When TItem is a class, the controllers change the held object in place and never replace it.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class ControllableValue<TItem>
    {
        TItem current;

        /// <summary>
        /// Allows an item to be controlled
        /// This function will support classes. Calls upon Action<TItem> to process an item
        /// </summary>
        /// <param name="defaultValue">Default value resets when something changes</param>
        /// <param name="reset">Resets the current item to the default value</param>
        /// <param name="controllers">Classses which can affect our item</param>
        /// <returns>The current item</returns>
        [Operator]
        [Metadata("flt.library.base.generics.controllable.class", "Controllable", "Generic",
            SubCategory = "Class",
            Author = "Seldavik",
            Help = "Allows an item to be controlled")]
        public TItem PushQueue(TItem defaultValue, [BoolBehaviour(BoolBehaviour.Bang)] bool reset,
            [DataCollector]IReadOnlyList<Action<TItem>> controllers)
        {
            // Reset is applied before the controllers run, so they act on the default value in
            // that same frame.
            if (reset)
            {
                current = defaultValue;
            }

            // Controllers run in list order, and a null entry is skipped.
            for (int i = 0; i < controllers.Count; i++)
            {
                if (controllers[i] != null)
                {
                    // The return value is ignored, so for a struct TItem the controller works on a
                    // copy and current does not change.
                    controllers[i](current);
                }
            }

            return current;
        }
    }

    /// <summary>
    /// For value types, each controller returns a new value, so the updates are kept.
    /// </summary>
    [Stateful]
    [ComVisible(false)]
    public class ControllableValueStruct<TItem> where TItem : struct
    {
        TItem current;

        /// <summary>
        /// Allows an item to be controlled,
        /// This function can support structs and go's alongisde the ControllableValue. Calls upon Func<TItem, TItem> to process an item
        /// </summary>
        /// <param name="defaultValue">Default value resets when something changes</param>
        /// <param name="reset">Resets the current item to the default value</param>
        /// <param name="controllers">Classses which can affect our item</param>
        /// <returns>The current item</returns>
        [Operator]
        [Metadata("flt.library.base.generics.controllable.struct", "Controllable", "Generic",
            SubCategory = "Struct",
            Author = "Seldavik",
            Help = "Allows an item to be controlled")]
        public TItem PushQueue(TItem defaultValue, [BoolBehaviour(BoolBehaviour.Bang)] bool reset,
            [DataCollector]IReadOnlyList<Func<TItem, TItem>> controllers)
        {
            // The default is applied before the controllers run, so a reset frame already includes
            // their effect.
            if (reset)
            {
                current = defaultValue;
            }

            // Controllers are chained: each one receives the previous one's output, so their order
            // changes the result.
            for (int i = 0; i < controllers.Count; i++)
            {
                if (controllers[i] != null)
                {
                    current = controllers[i](current);
                }
            }

            return current;
        }
    }
}
