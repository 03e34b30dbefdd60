using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// Represents a join inside a skeleton.
    /// </summary>
    public sealed class Joint
    {
        private List<Joint> children = new List<Joint>();
        private Joint parentJoint;
        private string name;
        private Matrix transform;

        /// <summary>
        /// Gets the parent joint.
        /// </summary>
        public Joint Parent { get { return parentJoint; } }

        /// <summary>
        /// Gets joint name.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Gets the local transform matrix.
        /// </summary>
        public Matrix Transform { get { return transform; } }

        /// <summary>
        /// Gets a collection of all children joints.
        /// </summary>
        public IReadOnlyList<Joint> Children { get { return children; } }

        /// <summary>
        /// Registers this joint in the parent's child list, so the hierarchy is built purely by
        /// constructing children with their parent.
        /// </summary>
        public Joint(Joint parent, string name, Matrix transform)
        {
            this.name = name;
            this.transform = transform;
            this.parentJoint = parent;
            if (this.parentJoint != null)
            {
                this.parentJoint.children.Add(this);
            }
        }
    }
}
