/*
 * Two value structs carry integer arguments: three thread group counts for a dispatch, and vertex
 * and instance counts with start offsets for an instanced draw. Each constructor defaults counts
 * to 1 and offsets to 0.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct DispatchArgs
    {
        public int ThreadGroupX;

        public int ThreadGroupY;

        public int ThreadGroupZ;

        /// <summary>
        /// Calling new DispatchArgs() with no arguments zero-initializes the struct instead of
        /// using these defaults of 1.
        /// </summary>
        public DispatchArgs(int threadGroupX = 1, int threadGroupY = 1, int threadGroupZ = 1)
        {
            ThreadGroupX = threadGroupX;
            ThreadGroupY = threadGroupY;
            ThreadGroupZ = threadGroupZ;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public struct DrawInstancedArgs
    {
        public int VertexCount;

        public int InstanceCount;

        public int StartVertexLocation;

        public int StartInstanceLocation;

        public DrawInstancedArgs(int vertexCount = 1, int instanceCount = 1, int startVertexLocation = 0, int startInstanceLocation = 0)
        {
            VertexCount = vertexCount;
            InstanceCount = instanceCount;
            StartInstanceLocation = startInstanceLocation;
            StartVertexLocation = startVertexLocation;
        }
    }
}
