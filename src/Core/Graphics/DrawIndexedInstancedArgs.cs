namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Arguments of an indexed instanced indirect draw, in the order the GPU reads them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct DrawIndexedInstancedArgs
    {
        public int IndicesCount;

        public int InstanceCount;

        public int StartIndexLocation;

        public int BaseVertexLocation;

        public int StartInstanceLocation;
    }
}
