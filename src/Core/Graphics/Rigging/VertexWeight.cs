namespace SeldaVik.Core.Graphics.Rigging
{
    /// <summary>
    /// Represents the influence of a bone on a vertex.
    /// </summary>
    public struct VertexWeight
    {
        /// <summary>
        /// The index of the vertex which is influenced by the bone.
        /// </summary>
        public uint VertexID;

        /// <summary>
        /// The strength of the bone influcence per vertex.
        /// </summary>
        public float Weight;

        /// <summary>
        /// No range check is done here; the id is validated only when it indexes into the table.
        /// </summary>
        public VertexWeight(uint vertexID, float weight)
        {
            VertexID = vertexID;
            Weight = weight;
        }
    }
}
