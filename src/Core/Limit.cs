/*
 * Immutable description of bounds on a value of type T, where each side is either bounded with a
 * value or unbounded. The three factories are the only way to build one, for lower-only,
 * upper-only or two-sided limits. It stores the bounds but performs no comparison; callers check
 * IsMinimumBounded or IsMaximumBounded before using the matching value.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class Limit<T> : ILimit<T>
    {
        /// <summary>
        /// Private so that every instance comes from a factory with a consistent flag and value
        /// pair.
        /// </summary>
        private Limit(bool minimumBounded, bool maximumBounded, T minimumValue, T maximumValue)
        {
            this.minimumBounded = minimumBounded;
            this.maximumBounded = maximumBounded;
            this.minimumValue = minimumValue;
            this.maximumValue = maximumValue;
        }


        public T MinimumValue 
        { 
            get 
            {
                return this.minimumValue;
            } 
        }


        public T MaximumValue 
        { 
            get 
            {
                return this.maximumValue;
            } 
        }


        public bool IsMinimumBounded 
        { 
            get 
            {
                return this.minimumBounded; 
            } 
        }


        public bool IsMaximumBounded
        {
            get
            {
                return this.maximumBounded;
            }
        }

        public static Limit<T> GreaterEqualThan(T minimumValue) 
        {
            // The unbounded maximum holds default(T), which for int is 0, so MaximumValue carries
            // no meaning here.
            return new Limit<T>(minimumBounded: true, maximumBounded: false, minimumValue: minimumValue, maximumValue: default(T));
        }

        public static Limit<T> LessEqualThan(T maximumValue)
        {
            return new Limit<T>(minimumBounded: false, maximumBounded: true, minimumValue: default(T), maximumValue: maximumValue);
        }

        /// <summary>
        /// Minimum and maximum are stored as given; their order is not checked.
        /// </summary>
        public static Limit<T> Range(T minimumValue, T maximumValue)
        {
            return new Limit<T>(minimumBounded: true, maximumBounded: true, minimumValue: minimumValue, maximumValue: maximumValue);
        }

        private bool minimumBounded;

        private bool maximumBounded;

        private T minimumValue;

        private T maximumValue;
    }
}
