using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// For each vertex, the other two corners of every triangle that uses it: the vertex's
    /// entries start at vertexStartOffset and run for vertexConnectionCount * 2 slots.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class VertexConnectionsTable
    {
        public int[] vertexStartOffset;
        public int[] vertexConnectionCount;
        public int[] vertexConnectionTable;
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public static class VertexConnections
    {
        /// <summary>
        /// Counts, for each vertex, the triangles that use it; connectionCount must be cleared and
        /// hold one slot per vertex.
        /// </summary>
        public static void ComputeConnectionCount(int[] indices, int triangleCount, int[] connectionCount)
        {
            for (int i = 0; i < triangleCount * 3; i++)
            {
                connectionCount[indices[i]]++;
            }
        }

        public static VertexConnectionsTable BuildConnectionTable(int[] indices, int triangleCount, int[] connectionCount)
        {
            var table = new VertexConnectionsTable();
            table.vertexConnectionCount = connectionCount;
            table.vertexStartOffset = new int[connectionCount.Length];

            int offset = 0;
            for (int v = 0; v < connectionCount.Length; v++)
            {
                table.vertexStartOffset[v] = offset;
                offset += connectionCount[v] * 2;
            }
            table.vertexConnectionTable = new int[offset];

            var written = new int[connectionCount.Length];
            for (int t = 0; t < triangleCount; t++)
            {
                for (int corner = 0; corner < 3; corner++)
                {
                    int v = indices[t * 3 + corner];
                    int slot = table.vertexStartOffset[v] + written[v];
                    table.vertexConnectionTable[slot] = indices[t * 3 + (corner + 1) % 3];
                    table.vertexConnectionTable[slot + 1] = indices[t * 3 + (corner + 2) % 3];
                    written[v] += 2;
                }
            }
            return table;
        }
    }
}
