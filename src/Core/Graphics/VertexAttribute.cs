namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Describes the properties of a vertex attribute.
    /// </summary>
    public struct VertexAttribute
    {
        /// <summary>
        /// Index tells apart several attributes of the same kind, such as a second texture set.
        /// </summary>
        public VertexAttributeKind Kind;
        public int Index;
    }
}
