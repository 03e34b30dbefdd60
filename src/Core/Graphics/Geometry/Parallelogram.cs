/*
 * Adds four vectors to a size-only primitive: a shift and a scale for the top and for the bottom.
 * None of the constructors set them, so they start as zero vectors, and only Size is taken from
 * the arguments. Setters raise a notification only when the vector changes. Equals compares Size
 * and all four vectors exactly. The hash code inherited from SizeOnlyPrimitive uses only Size,
 * which still gives equal instances equal hashes.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Parallelogram : SizeOnlyPrimitive, IEquatable<Parallelogram>
    {
        private Vector3 topShift;
        private Vector3 bottomShift;
        private Vector3 topScale;
        private Vector3 bottomScale;
        public Vector3 BottomShift
        {
            get { return bottomShift; }
            set
            {
                if (bottomShift != value)
                {
                    bottomShift = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Vector3 TopShift
        {
            get { return topShift; }
            set
            {
                if (topShift != value)
                {
                    topShift = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Vector3 BottomScale
        {
            get { return bottomScale; }
            set
            {
                if (bottomScale != value)
                {
                    bottomScale = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Vector3 TopScale
        {
            get { return topScale; }
            set
            {
                if (topScale != value)
                {
                    topScale = value;
                    RaisePropertyChanged();
                }
            }
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Parallelogram"; }
        }

        #region Constructors
        public Parallelogram(Vector3 size) : base(size) { }
        /// <summary>
        /// Expands a single float into a uniform vector, so 2 becomes (2,2,2).
        /// </summary>
        public Parallelogram(float size) : base(new Vector3(size)) { }
        /// <summary>
        /// Uses the base default size of (1,1,1).
        /// </summary>
        public Parallelogram() { }
        #endregion

        /// <summary>
        /// All five vectors must match component for component.
        /// </summary>
        public bool Equals(Parallelogram other)
        {
            return (Size == other.Size &&
                bottomShift == other.bottomShift &&
                topShift == other.topShift &&
                bottomScale == other.bottomScale &&
                topScale == other.topScale);
        }
    }
}
