/*
 * Holds the settings of a cylinder lattice primitive and computes no geometry itself. Each setting
 * is a private field behind a property. Each setter stores a new value only when it differs from
 * the old one, and then raises PropertyChanged through the base class, so subscribers hear of
 * every real change. PrimitiveType reports a fixed name for the kind.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class CylinderLattice : PrimitiveDescriptorBase
    {
        private float radius;
        private float length;
        private bool caps;
        private int resolution;
        private int count;
        private bool center;
        private float offset;
        private float start;
        private float repeatStep;
        private Axis axis;

        public float Radius
        {
            get { return radius; }
            // Assigning the current value raises nothing. Because NaN != NaN is true, assigning
            // NaN raises the event on every assignment.
            set { if (radius != value) { radius = value; RaisePropertyChanged(); } }
        }

        public float Length
        {
            get { return length; }
            set { if (length != value) { length = value; RaisePropertyChanged(); } }
        }

        public bool Caps
        {
            get { return caps; }
            set { if (caps != value) { caps = value; RaisePropertyChanged(); } }
        }

        public int Resolution
        {
            get { return resolution; }
            set { if (resolution != value) { resolution = value; RaisePropertyChanged(); } }
        }

        public int Count
        {
            get { return count; }
            set { if (count != value) { count = value; RaisePropertyChanged(); } }
        }

        public bool Center
        {
            get { return center; }
            set { if (center != value) { center = value; RaisePropertyChanged(); } }
        }

        public float Offset
        {
            get { return offset; }
            set { if (offset != value) { offset = value; RaisePropertyChanged(); } }
        }

        public float Start
        {
            get { return start; }
            set { if (start != value) { start = value; RaisePropertyChanged(); } }
        }

        public float RepeatStep
        {
            get { return repeatStep; }
            set { if (repeatStep != value) { repeatStep = value; RaisePropertyChanged(); } }
        }

        public Axis Axis
        {
            get { return axis; }
            set { if (axis != value) { axis = value; RaisePropertyChanged(); } }
        }

        /// <summary>
        /// Defaults go through the properties. Each one differs from the zeroed field, so it raises
        /// PropertyChanged, but nobody can have subscribed yet. Offset and Start keep 0 and Axis
        /// starts as Axis.Y.
        /// </summary>
        public CylinderLattice()
        {
            Radius = 0.5f;
            Length = 1.0f;
            Caps = true;
            Resolution = 16;
            Count = 2;
            Center = true;
            RepeatStep = 1.0f;
            Axis = Axis.Y;
        }

        /// <summary>
        /// IgnoreAttribute marks this property. The value is a constant string rather than a stored
        /// setting, so it has no field and no change notification.
        /// </summary>
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "CylinderLattice"; }
        }
    }
}
