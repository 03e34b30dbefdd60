using System;
using SeldaVik.Core.Graphics.Geometry;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Describes the properties of an index attribute.
    /// </summary>
    public struct IndexAttributeProperty
    {
        /// <summary>
        /// Number of indices that DataPointer refers to, not the byte length of the data.
        /// </summary>
        public int IndexCount;

        /// <summary>
        /// Pointer to the raw index data.
        /// </summary>
        public IntPtr DataPointer;
    }
}
