/*
 * Adds AcquireReadView and AcquireWriteView to the buffer classes. Each creates a new view over
 * the buffer, using the implicit conversion to Buffer and the buffer's own ResourceTracker so that
 * the view is tracked alongside the buffer. Only WriteableStructuredBuffer gets write views,
 * because it is the only one of these classes created with the UnorderedAccess bind flag. Each
 * returned view is a new disposable object that the caller owns.
 */
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class StructuredBufferExtensionMethods
    {
        #region dynamic

        public static StructuredBufferReadView AcquireReadView(this DynamicStructuredBuffer structuredBuffer)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        /// <summary>
        /// The ranged overload covers elementCount elements starting at firstElement; for example,
        /// firstElement 10 with elementCount 5 exposes elements 10 to 14.
        /// </summary>
        public static StructuredBufferReadView AcquireReadView(this DynamicStructuredBuffer structuredBuffer, int firstElement, int elementCount)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount);
        }

        #endregion

        #region default

        /// <summary>
        /// Only a whole-buffer read view is provided for DefaultStructuredBuffer.
        /// </summary>
        public static StructuredBufferReadView AcquireReadView(this DefaultStructuredBuffer structuredBuffer)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        #endregion

        #region immutable

        public static StructuredBufferReadView AcquireReadView(this ImmutableStructuredBuffer structuredBuffer)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        public static StructuredBufferReadView AcquireReadView(this ImmutableStructuredBuffer structuredBuffer, int firstElement, int elementCount)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount);
        }

        #endregion

        #region writeable

        public static StructuredBufferReadView AcquireReadView(this WriteableStructuredBuffer structuredBuffer)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker);
        }

        public static StructuredBufferReadView AcquireReadView(this WriteableStructuredBuffer structuredBuffer, int firstElement, int elementCount)
        {
            return new StructuredBufferReadView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount);
        }

        /// <summary>
        /// Whole-buffer unordered-access view; viewOption is passed straight to
        /// StructuredBufferWriteView and defaults to StructuredBufferWriteViewOption.Default.
        /// </summary>
        public static StructuredBufferWriteView AcquireWriteView(this WriteableStructuredBuffer structuredBuffer, StructuredBufferWriteViewOption viewOption = StructuredBufferWriteViewOption.Default)
        {
            return new StructuredBufferWriteView(structuredBuffer, structuredBuffer.ResourceTracker, viewOption);
        }

        /// <summary>
        /// The ranged write view has no default option, so callers must choose viewOption
        /// explicitly.
        /// </summary>
        public static StructuredBufferWriteView AcquireWriteView(this WriteableStructuredBuffer structuredBuffer, int firstElement, int elementCount, StructuredBufferWriteViewOption viewOption)
        {
            return new StructuredBufferWriteView(structuredBuffer, structuredBuffer.ResourceTracker, firstElement, elementCount, viewOption);
        }

        #endregion
    }
}
