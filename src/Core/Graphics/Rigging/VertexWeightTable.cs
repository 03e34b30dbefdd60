using System;

using SharpDX;

namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// Represents per vertex bone indices for a vertex bone weighting.
    /// </summary>
    public sealed class VertexWeightTable
    {
        private readonly Int4[] vertexID;
        private readonly Vector4[] weights;

        /// <summary>
        /// A collection of vertex descriptions
        /// </summary>
        public Int4[] VertexID { get { return vertexID; } }

        /// <summary>
        /// A collection of per-vertex weights.
        /// </summary>
        public Vector4[] Weights { get { return weights; } }

        /// <summary>
        /// Both arrays are stored without a copy, so callers must not mutate them afterwards. Their
        /// lengths are not checked to be equal.
        /// </summary>
        public VertexWeightTable(Int4[] ids, Vector4[] weights)
        {
            if (ids == null) throw new ArgumentNullException("ids");
            if (weights == null) throw new ArgumentNullException("weights");

            this.vertexID = ids;
            this.weights = weights;
        }
    }
}
