/*
 * Holds the settings of a disc primitive: phase, cycles, inner and outer radii, a flat flag and a
 * resolution. Each setter raises PropertyChanged only when the value actually changes.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Disc : PrimitiveDescriptorBase
    {
        private float phase;
        private float cycles;
        private float innerRadius;
        private float outerRadius;
        private bool flat;
        private int resolution;

        public float Phase
        {
            get { return phase; }
            // The same change-only rule holds for every property here. Setting an equal value
            // leaves subscribers unaware of the assignment.
            set { if (phase != value) { phase = value; RaisePropertyChanged(); } }
        }

        public float Cycles
        {
            get { return cycles; }
            set { if (cycles != value) { cycles = value; RaisePropertyChanged(); } }
        }

        public float InnerRadius
        {
            get { return innerRadius; }
            set { if (innerRadius != value) { innerRadius = value; RaisePropertyChanged(); } }
        }

        public float OuterRadius
        {
            get { return outerRadius; }
            set { if (outerRadius != value) { outerRadius = value; RaisePropertyChanged(); } }
        }

        public bool Flat
        {
            get { return flat; }
            set { if (flat != value) { flat = value; RaisePropertyChanged(); } }
        }

        public int Resolution
        {
            get { return resolution; }
            set { if (resolution != value) { resolution = value; RaisePropertyChanged(); } }
        }

        /// <summary>
        /// Phase and InnerRadius are not set here, so they keep 0. With the defaults, InnerRadius 0
        /// and OuterRadius 1, Resolution 20 and Cycles 1.
        /// </summary>
        public Disc()
        {
            Cycles = 1.0f;
            OuterRadius = 1.0f;
            Flat = true;
            Resolution = 20;
        }

        /// <summary>
        /// Fixed name of the primitive kind, independent of the settings.
        /// </summary>
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Disc"; }
        }
    }
}
