/*
 * Holds the settings of a rounded rectangle primitive. Each setter raises PropertyChanged only
 * when the stored value changes, and RoundRectangleZ extends the class with depth settings.
 */
using System;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class RoundRectangle : PrimitiveDescriptorBase
    {
        private Vector2 innerRadius;
        private float outerRadius;
        private int cornerResolution;
        private bool enableCenter;

        public Vector2 InnerRadius
        {
            get { return innerRadius; }
            // A change is detected with the Vector2 inequality operator, so a change to either
            // component raises the event.
            set { if (innerRadius != value) { innerRadius = value; RaisePropertyChanged(); } }
        }

        public float OuterRadius
        {
            get { return outerRadius; }
            set { if (outerRadius != value) { outerRadius = value; RaisePropertyChanged(); } }
        }

        public int CornerResolution
        {
            get { return cornerResolution; }
            set { if (cornerResolution != value) { cornerResolution = value; RaisePropertyChanged(); } }
        }

        public bool EnableCenter
        {
            get { return enableCenter; }
            set { if (enableCenter != value) { enableCenter = value; RaisePropertyChanged(); } }
        }

        /// <summary>
        /// InnerRadius is not assigned, so it starts as the zero vector. The other three settings
        /// get their defaults through their setters.
        /// </summary>
        public RoundRectangle()
        {
            OuterRadius = 1.0f;
            CornerResolution = 8;
            EnableCenter = true;
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "RoundRectangle"; }
        }
    }
}
