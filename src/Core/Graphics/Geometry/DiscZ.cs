/*
 * Holds the parameters of the "DiscZ" primitive: phase, cycles, inner and outer radius, a flat
 * flag, resolution, extrude and axis. Every setter writes its field and raises a property-changed
 * notification only when the new value differs from the stored one, so assigning the current value
 * is a silent no-op. Resolution is the only checked value, and it must be positive. Equals treats
 * two descriptors as equal when all eight parameters match exactly.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class DiscZ : PrimitiveDescriptorBase, IEquatable<DiscZ>
    {
        private float phase;
        private float cycles;
        private float outerradius;
        private float innerradius;
        private bool flat;
        private int resolution;
        private float extrude;
        private Axis axis;

        public float Phase
        {
            get { return phase; }
            set
            {
                // Floats are compared exactly, so any change, however small, counts and raises a
                // notification.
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

        public int Resolution
        {
            get { return resolution; }
            set
            {
                if (resolution!=value)
                {
                    // The range check runs only for a different value. A zero or negative value
                    // throws before the field changes, so the old resolution is kept.
                    if (value <= 0)
                        throw new ArgumentOutOfRangeException("Resolution", "Must be greater than 0");

                    resolution = value;
                    RaisePropertyChanged();
                }
            }
        }

        public float Extrude
        {
            get { return extrude; }
            set
            {
                if (extrude!=value)
                {
                    extrude = value;
                    RaisePropertyChanged();
                }
            }
        }

         public Axis Axis
        {
            get { return axis; }
            set
            {
                if (axis!=value)
                {
                    axis = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Assignments made through the properties raise notifications during construction when
        /// they differ from the field defaults. Phase 0 and InnerRadius 0 match the defaults and
        /// stay silent, while Cycles, Flat and Resolution raise one each. Extrude and Axis keep
        /// their default values.
        /// </summary>
        public DiscZ()
        {
            Phase = 0.0f;
            Cycles = 1;
            InnerRadius = 0;
            // Written to the field directly, so no notification is raised for the outer radius.
            outerradius = 1;
            Flat = true;
            Resolution = 20;
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "DiscZ"; }
        }

        /// <summary>
        /// A null argument gives false. Floats are compared with ==, so values that differ only by
        /// rounding, such as 0.1f+0.2f and 0.3f, are not equal.
        /// </summary>
        public bool Equals(DiscZ o)
        {
            if (o == null)
                return false;

            return (this.Cycles == o.Cycles &&
                this.Flat == o.Flat &&
                this.InnerRadius == o.InnerRadius &&
                this.OuterRadius == o.OuterRadius &&
                this.Phase == o.Phase &&
                this.Resolution == o.Resolution &&
                this.Extrude == o.Extrude &&
                this.axis == o.Axis);
        }
    }
}
