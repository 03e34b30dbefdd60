/*
 * Holds the settings of a sphere primitive: a radius plus separate cycle and resolution values for
 * X and Y. Each setter raises PropertyChanged only when its value changes.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Sphere : PrimitiveDescriptorBase
    {
        private float radius;
        private float cyclesX;
        private float cyclesY;
        private int resolutionX;
        private int resolutionY;

        public float Radius
        {
            get { return radius; }
            // Change-only notification: assigning 0.5f to a radius already at 0.5f raises nothing.
            set { if (radius != value) { radius = value; RaisePropertyChanged(); } }
        }

        public float CyclesX
        {
            get { return cyclesX; }
            set { if (cyclesX != value) { cyclesX = value; RaisePropertyChanged(); } }
        }

        public float CyclesY
        {
            get { return cyclesY; }
            set { if (cyclesY != value) { cyclesY = value; RaisePropertyChanged(); } }
        }

        public int ResolutionX
        {
            get { return resolutionX; }
            set { if (resolutionX != value) { resolutionX = value; RaisePropertyChanged(); } }
        }

        public int ResolutionY
        {
            get { return resolutionY; }
            set { if (resolutionY != value) { resolutionY = value; RaisePropertyChanged(); } }
        }

        /// <summary>
        /// Every field gets a default through its setter, and none is left at zero. X and Y start
        /// equal: 1 cycle and resolution 16 each.
        /// </summary>
        public Sphere()
        {
            Radius = 0.5f;
            CyclesX = 1.0f;
            CyclesY = 1.0f;
            ResolutionX = 16;
            ResolutionY = 16;
        }

        /// <summary>
        /// Constant kind name, not tied to any setting.
        /// </summary>
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Sphere"; }
        }
    }
}
