/*
 * Holds the settings of a torus primitive: a radius, a tube radius and two resolutions. Each
 * setter raises PropertyChanged only when its value differs from the stored one.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Torus : PrimitiveDescriptorBase
    {
        private float radius;
        private float tubeRadius;
        private int resolutionX;
        private int resolutionY;

        public float Radius
        {
            get { return radius; }
            set { if (radius != value) { radius = value; RaisePropertyChanged(); } }
        }

        public float TubeRadius
        {
            get { return tubeRadius; }
            set { if (tubeRadius != value) { tubeRadius = value; RaisePropertyChanged(); } }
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
        /// All four settings get defaults through the setters. ResolutionX starts at 32, twice
        /// ResolutionY's 16, and TubeRadius 0.1f is a fifth of Radius 0.5f.
        /// </summary>
        public Torus()
        {
            Radius = 0.5f;
            TubeRadius = 0.1f;
            ResolutionX = 32;
            ResolutionY = 16;
        }

        /// <summary>
        /// Fixed kind name returned for every instance.
        /// </summary>
        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Torus"; }
        }
    }
}
