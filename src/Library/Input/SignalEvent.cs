/*
 * Turns events raised by a signal source into a one-shot boolean that the Self operator reads.
 * Assigning Source subscribes Raised, which sets a flag. Self returns that flag and clears it, so
 * every raise since the last read is reported once.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Input
{
    [ServiceImporter]
    [ComVisible(false)]
    public class SignalEvent
    {
        ISignalEventSource source;

        /// <summary>
        /// Several raises between two Self calls collapse into a single true.
        /// </summary>
        bool clicked;

        [EventSink]
        public ISignalEventSource Source
        {
            set
            {
                // Setting null unsubscribes from the current source, if any.
                if (value == null)
                {
                    if (source != null)
                        source.Raised -= Raised;
                    source = null;
                    return;
                }

                source = value;
                source.Raised += Raised;
            }
        }

        void Raised(object sender, EventArgs e)
        {
            clicked = true;
        }

        /// <summary>
        /// Signals when hit
        /// </summary>
        /// <returns>Clicked state</returns>
        [Operator]
        [Metadata("flt.library.input.onsignal", "OnSignal", "Event",
            SubCategory = "State",
            Author = "Seldavik",
            Help = "")]
        public bool Self()
        {
            // Copy before clearing, so this call reports the raise and the next call returns false
            // unless another raise arrives.
            bool copyClick = clicked;
            clicked = false;

            return copyClick;
        }
    }
}
