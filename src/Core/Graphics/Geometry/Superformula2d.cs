/*
 * Holds the parameters of the "Superformula2d" primitive. These are phase, cycles, inner and outer
 * radius, a flat flag, a resolution and the six values a, b, m, n1, n2 and n3. Every setter stores
 * its value and raises a property-changed notification only when the new value differs, and
 * Resolution additionally throws for values of zero or below. The constructor mixes setter calls
 * and direct field writes, so only some defaults produce notifications. Equals compares all twelve
 * parameters with exact equality.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Superformula2d : PrimitiveDescriptorBase, IEquatable<Superformula2d>
    {
        private float phase;
        private float cycles;
        private float innerradius;
        private float outerradius;
        private bool flat;
        private int resolution;
        /// <summary>
        /// Backing fields for the A, B, M, N1, N2 and N3 properties. The constructor sets them
        /// directly to m = 0 and 1 for the rest.
        /// </summary>
        private float a,b,m,n1,n2,n3;

        public float Phase
        {
            get { return phase; }
            set
            {
                // Exact float comparison, so assigning the same value again raises nothing.
                if (phase != value)
                {
                    phase = value;
                    RaisePropertyChanged();
                }
            }
        }

        public float Cycles
        {
            get { return cycles; }
            set
            {
                if (cycles != value)
                {
                    cycles = value;
                    RaisePropertyChanged();
                }
            }
        }

        public float InnerRadius
        {
            get { return innerradius; }

            set
            {
                if (innerradius != value)
                {
                    innerradius = value;
                    RaisePropertyChanged();
                }
            }
        }

        public float OuterRadius
        {
            get { return outerradius; }
            set
            {
                if (outerradius != value)
                {
                    outerradius = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool Flat
        {
            get { return flat; }
            set
            {
                if (flat != value)
                {
                    flat = value;
                    RaisePropertyChanged();
                }
            }
        }

        public float A
        {
            get { return a; }
            set
            {
                // The same change-only notification as the other setters. None of the six letter
                // parameters has a range check.
                if (a!=value)
                {
                    a = value;
                    RaisePropertyChanged();
                }
            }
        }

         public float B
        {
            get { return b; }
            set
            {
                if (b!=value)
                {
                    b = value;
                    RaisePropertyChanged();
                }
            }
        }

         public float M
        {
            get { return m; }
            set
            {
                if (m!=value)
                {
                    m = value;
                    RaisePropertyChanged();
                }
            }
        }

         public float N1
        {
            get { return n1; }
            set
            {
                if (n1!=value)
                {
                    n1 = value;
                    RaisePropertyChanged();
                }
            }
        }
         public float N2
        {
            get { return n2; }
            set
            {
                if (n2!=value)
                {
                    n2 = value;
                    RaisePropertyChanged();
                }
            }
        }
         public float N3
        {
            get { return n3; }
            set
            {
                if (n3!=value)
                {
                    n3 = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int Resolution
        {
            get { return resolution; }
            set
            {
                if (resolution!=value)
                {
                    // Only a different value is checked. Zero or negative throws and the stored
                    // resolution stays as it was.
                    if (value <= 0)
                        throw new ArgumentOutOfRangeException("Resolution", "Must be greater than 0");

                    resolution = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Superformula2d()
        {
            // Phase 0 and InnerRadius 0 match the zero defaults and raise nothing. Cycles 1, Flat
            // true and Resolution 20 differ from them and raise one notification each, and
            // Resolution also passes its positive check.
            Phase = 0.0f;
            Cycles = 1.0f;
            InnerRadius = 0;
            Flat = true;
            Resolution = 20;
            // From here on the fields are written directly, so m, n1 to n3, a, b and the outer
            // radius get their defaults without notifications.
            m = 0;
            n1 = 1;
            n2 = 1;

            n3 = 1;

            a = 1;
            b = 1;
            outerradius = 1;
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Superformula2d"; }
        }

        /// <summary>
        /// Returns false for null. All twelve parameters must be exactly equal, so any tiny float
        /// difference makes the descriptors unequal.
        /// </summary>
        public bool Equals(Superformula2d o)
        {
            if (o == null)
                return false;

            return (this.Cycles == o.Cycles &&
                this.Flat == o.Flat &&
                this.InnerRadius == o.InnerRadius &&
                this.Phase == o.Phase &&
                this.Resolution == o.Resolution &&
                this.OuterRadius == o.OuterRadius &&
                this.A == o.A &&
                this.B == o.B &&
                this.M == o.M &&
                this.N1 == o.N1 &&
                this.N2 == o.N2 &&
                this.N3 == o.N3
                );
        }
    }
}
