using SharpDX;

namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// This class describes a bone in a skeleton.
    /// </summary>
    public sealed class BoneDefinition
    {
        private string name;
        private Matrix offsetMatrix;
        private VertexWeight[] vertexWeights;

        /// <summary>
        /// Private constructor: instances can only be created inside this class.
        /// </summary>
        private BoneDefinition(string name, Matrix offsetMatrix, VertexWeight[] vertexWeights)
        {
            this.name = name;
            this.offsetMatrix = offsetMatrix;
            this.vertexWeights = vertexWeights;
        }

        /// <summary>
        /// Wether this bone has vertex weights.
        /// </summary>
        public bool HasWeights { get { return vertexWeights != null; } }

        /// <summary>
        /// The name of this bone.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// A collection of weights for this bone
        /// </summary>
        public VertexWeight[] VertexWeights { get { return vertexWeights; } }

        /// <summary>
        /// The bind pose transform for this bone.
        /// </summary>
        public Matrix OffsetMatrix { get { return offsetMatrix; } }
    }

}
