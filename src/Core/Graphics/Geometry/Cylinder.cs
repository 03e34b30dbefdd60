/*
 * Describes a cylinder primitive as a set of change-notifying properties: two radii, length, sweep
 * cycles, caps, column and row resolution, a center flag, an offset and an axis. Each setter
 * stores the value and calls RaisePropertyChanged only when the value differs, and the constructor
 * sets its defaults through those setters. PrimitiveType reports the fixed name "Cylinder".
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Cylinder : PrimitiveDescriptorBase
    {
        private float radius1;
        private float radius2;
        private float length;
        private float cycles;
        private bool caps;
        private int resolutionX;
        private int resolutionY;
        private bool center;
        private float offset;
        private Axis axis;

        public float Radius1
        {
            get { return radius1; }
            // Floats are compared exactly, so only a different value raises the notification and
            // assigning the same value again is silent.
            set { if (radius1 != value) { radius1 = value; RaisePropertyChanged(); } }
        }

        public float Radius2
        {
            get { return radius2; }
            set { if (radius2 != value) { radius2 = value; RaisePropertyChanged(); } }
        }

        public float Length
        {
            get { return length; }
            set { if (length != value) { length = value; RaisePropertyChanged(); } }
        }

        public float Cycles
        {
            get { return cycles; }
            set { if (cycles != value) { cycles = value; RaisePropertyChanged(); } }
        }

        public bool Caps
        {
            get { return caps; }
            set { if (caps != value) { caps = value; RaisePropertyChanged(); } }
        }

        public int ResolutionX
        {
            get { return resolutionX; }
            // Resolutions are not checked here, so any int, including zero or a negative value, is
            // stored.
            set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } }
        }

        public int ResolutionY
        {
            get { return resolutionY; }
            set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } }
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

        public Axis Axis
        {
            get { return axis; }
            set { if (axis != value) { axis = value; RaisePropertyChanged(); } }
        }

        /// <summary>
        /// Defaults go through the setters, so each assignment that differs from the field's
        /// initial value raises a notification during construction; Offset is never set and stays
        /// 0.
        /// </summary>
        public Cylinder()
        {
            Radius1 = 0.5f;
            Radius2 = 0.5f;
            Length = 1.0f;
            Cycles = 1.0f;
            Caps = true;
            ResolutionX = 16;
            ResolutionY = 2;
            Center = true;
            Axis = Axis.Y;
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Cylinder"; }
        }
    }
}
