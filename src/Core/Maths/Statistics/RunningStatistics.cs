/*
 * Keeps the most recent values in a fixed-size ring buffer and reports their minimum, maximum and
 * mean, each null until something has been pushed.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SeldaVik.Core.Maths.Statistics
{
    /// <summary>
    ///     Class to hold statistics values
    /// </summary>
    [ComVisible(false)]
    public class RunningStatistics
    {
        private float[] elements;
        /// <summary>
        /// Number of valid slots, capped at the buffer length; since writing starts at slot 0,
        /// slots 0 to written - 1 always hold the data.
        /// </summary>
        private int written;
        /// <summary>
        /// Next slot to overwrite, wrapping to 0 after the last slot.
        /// </summary>
        private int writeIndex;

        /// <summary>
        ///     Do not access
        /// </summary>
        public IReadOnlyList<float> DataBuffer => this.elements;

        public RunningStatistics(int elementCount)
        {
            if (elementCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(elementCount), "Must be greater than 0");

            this.elements = new float[elementCount];
        }

        /// <summary>
        /// With capacity 3, pushing 1, 2, 3, 4 leaves [4, 2, 3], written 3 and writeIndex 1, so the
        /// minimum is 2, maximum 4 and average 3.
        /// </summary>
        public void Push(float value)
        {
            this.elements[this.writeIndex++] = value;

            this.writeIndex = (this.writeIndex == this.elements.Length) ? 0 : this.writeIndex;
            ++this.written;

            this.written = (this.written <= this.elements.Length) ? this.written : this.elements.Length;
        }


        public  bool    IsEmpty => this.written == 0;

        public float? MinimumValue
        {
            get
            {
                return this.written > 0
                    ? FloatArrayAggregates.Min(this.elements, 0, this.written) 
                    : default(float?);
            }
        }

        public float? MaximumValue
        {
            get
            {
                return this.written > 0
                    ? FloatArrayAggregates.Max(this.elements, 0, this.written)
                    : default(float?);
            }
        }

        public float? Average
        {
            get
            {
                return this.written > 0
                    ? FloatArrayAggregates.Mean(this.elements, 0, this.written)
                    : default(float?);
            }
        }
    }
}
