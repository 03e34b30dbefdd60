/*
 * Maps a time to the step in effect at that time. Given ascending key times, it returns the item
 * of the last key at or before the query, clamped to the first and last items. FindIndex uses a
 * binary search and FindIndexLinear a scan. Both clamp the ends the same way, and the GetValue
 * methods just index items with their result.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Animation {
    [ComVisible(false)]
    public class AnimationSteps<TItem> {
        private readonly float[] times;
        private readonly TItem[] items;
        public int Count
        {
            get
            {
                return times.Length;
            }
        }


        /// <summary>
        /// The arrays are kept by reference, not copied, so later writes by the caller change the
        /// lookups; times must be sorted ascending for either search.
        /// </summary>
        public AnimationSteps(float[] times, TItem[] items)
        {
            if (times == null)
                throw new ArgumentNullException("times");
            if (items == null)
                throw new ArgumentNullException("items");
            if (times.Length != items.Length)
                throw new ArgumentException("times and items length do not match");
            if (times.Length == 0)
                throw new ArgumentException("empty arrays are not allowed");
            this.times = times;
            this.items = items;
        }

        public TItem GetValue(float time)
        {
            int index = FindIndex(time);
            return items[index];
        }
        public TItem GetValueLinearSeach(float time)
        {
            int index = FindIndexLinear(time);
            return items[index];
        }

        /// <summary>
        /// Times before the first key give index 0 and times at or after the last key give the last
        /// index; a single key always maps to 0.
        /// </summary>
        public int FindIndex(float time)
        {
            if (times.Length == 1)
                return 0;
            if (time <= times[0])
                return 0;
            if (time >= times[times.Length - 1])
                return times.Length - 1;
            int index = Array.BinarySearch(times, time);
            // A miss returns the complement of the next larger element's index, so ~index - 1 is
            // the step before it; for times {0,1,2}, 1.5 gives ~2, then 1.
            return index >= 0 ? index : ~index - 1;
        }
        public int FindIndexLinear(float time)
        {
            if (times.Length == 1)
                return 0;
            if (time <= times[0])
                return 0;
            if (time >= times[times.Length - 1])
                return times.Length - 1;

            // Finds the i with times[i] <= time < times[i+1]; with duplicate keys this picks the
            // last equal one, while the binary search may return any of them.
            for (int i = 0; i < times.Length - 1; i++)
            {
                float t0 = times[i];
                float t1 = times[i + 1];
                if (time >= t0 && time < t1)
                {
                    return i;
                }
            }
            // Reached for NaN, since every comparison above is false for it.
            return 0;
        }
        public float TimeAt(int index)
        {
            return times[index];
        }
        public TItem ElementAt(int index)
        {
            return items[index];
        }
    }
}
