/*
 * Holds the base radius and height of a "Pyramid" primitive. Setters notify only on a real change.
 * The constructor writes the fields directly, so creating an instance raises no notification.
 * Equals compares both fields exactly and returns false for null.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class Pyramid : PrimitiveDescriptorBase, IEquatable<Pyramid>
    {
        private float baseRadius;
        private float height;

        public float BaseRadius
        {
            get { return baseRadius; }
            set
            {
                if (baseRadius != value)
                {
                    baseRadius = value;
                    RaisePropertyChanged();
                }
            }
        }

        public float Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Pyramid()
        {
            // Written to the fields rather than through the properties, so the defaults of 0.5 and
            // 1 raise no change events.
            baseRadius = 0.5f;
            height = 1.0f;
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "Pyramid"; }
        }

        public bool Equals(Pyramid o)
        {
            if (o == null)
                return false;

            return (this.baseRadius == o.baseRadius &&
                this.height == o.height);
        }
    }
}
