using System;
using SeldaVik.Core.Graphics.Geometry;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Describes the properties of a vertex attribute.
    /// </summary>
    public struct VertexAttributeProperty
    {
        /// <summary>
        /// Description of the vertex attribute.
        /// </summary>
        public VertexAttribute Attribute;

        /// <summary>
        /// Pointer to the raw vertex data.
        /// </summary>
        public IntPtr DataPointer;
    }
}
