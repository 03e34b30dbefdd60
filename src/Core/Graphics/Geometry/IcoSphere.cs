/*
 * Holds the radius and subdivision count of an "IcoSphere" primitive. Both setters notify only
 * when the value changes. Equals needs both values to match exactly.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    public class IcoSphere : PrimitiveDescriptorBase, IEquatable<IcoSphere>
    {
        private float radius;
        private int subdiv;

        public float Radius
        {
            get { return radius; }
            set
            {
                if (radius != value)
                {
                    radius = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// There is no range check here, so any int, zero and negative values included, is stored.
        /// </summary>
        public int Subdivisions
        {
            get { return subdiv; }
            set
            {
                if (subdiv != value)
                {
                    subdiv = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Both defaults differ from the zero field values, so building an instance raises two
        /// notifications.
        /// </summary>
        public IcoSphere()
        {
            this.Radius = 0.5f;
            this.Subdivisions = 1;
        }

        [IgnoreAttribute]
        public override string PrimitiveType
        {
            get { return "IcoSphere"; }
        }

        public bool Equals(IcoSphere o)
        {
            if (o == null)
                return false;

            return (this.Radius == o.Radius &&
                    this.Subdivisions == o.Subdivisions
                    );
        }
    }
}
