/*
 * Records time-stamped input values and plays them back by time. While record is true, each call
 * appends input with the stopwatch's elapsed seconds, trims the oldest entries down to
 * elementCount, and returns input. Otherwise it returns the recorded value whose time span
 * contains playtime, clamped to the first or last entry.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using System.Collections.Generic;
using System.Diagnostics;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Collections.Spreads 
{
    [Stateful]
    [ComVisible(false)]
    public class RecordOperation<TItem> 
    {  
        
        /// <summary>
        /// queueTime and queueData are parallel lists: entry i of one pairs with entry i of the
        /// other, so they are always added to and removed from together.
        /// </summary>
        List<float> queueTime = new List<float>(128);
        List<TItem> queueData = new List<TItem>(128);
        /// <summary>
        /// Timestamps are seconds since construction or since the last reset.
        /// </summary>
        Stopwatch stopWatch = Stopwatch.StartNew();

        

        [Metadata(
        "flt.library.base.generics.record",
        "Record",
        "Generic",
        Author = "Seldavik",
        Help = "Pushes item into a queue")]
        [Operator(false)]
        public TItem Record(TItem input, bool record, float playtime, int elementCount = 128, bool reset = false)
        {
            if (reset)
            {
                queueTime.Clear();
                queueData.Clear();
                stopWatch.Restart();
            }
            
            

            if (record)
            {
                queueTime.Add((float)stopWatch.Elapsed.TotalSeconds);
                queueData.Add(input);
                // An elementCount of zero or less empties both lists right after the add. The
                // Count > 0 check stops the loop at empty.
                while (queueTime.Count > elementCount && queueTime.Count > 0)
                {
                    queueTime.RemoveAt(0);
                    queueData.RemoveAt(0);
                }
                return input;
            }
            else
            {
                // With nothing recorded, playback yields default(TItem).
                if(queueTime.Count == 0)
                    return default(TItem);

                if (playtime < queueTime[0])
                    return queueData[0];

                // This is a linear scan with inclusive bounds. For times [0,1,2], a playtime of
                // 1.5 returns item 1. A playtime of exactly 1 already matches at i=0 and returns
                // item 0.
                for (int i = 0; i < queueTime.Count-1; i++)
                {
                    if (playtime >= queueTime[i] && playtime <= queueTime[i + 1])
                        return queueData[i];
                }

                // A playtime past the last timestamp holds the last recorded value.
                return queueData[queueData.Count - 1];

                
            }
        }
        
    }

}
