/*
 * Keeps a structured buffer write view so that its hidden append/consume counter can be copied on
 * the GPU into a raw buffer at an offset, through the graphics context's CopyStructureCount.
 */
namespace SeldaVik.Graphics.Direct3D11 
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class StructuredBufferCounterSource
    {
        private StructuredBufferWriteView writeView;

        public StructuredBufferCounterSource(StructuredBufferWriteView writeView)
        {
            this.writeView = writeView;
        }

        public void CopyTo(Direct3D11GraphicsContext graphicsContext, WriteableRawBuffer rawBuffer, int offset)
        {
            graphicsContext.CopyStructureCount(this.writeView, rawBuffer, offset);
        }
    }
}
