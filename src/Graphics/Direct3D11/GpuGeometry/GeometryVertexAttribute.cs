/*
 * GeometryVertexAttribute numbers seven attributes from 0 to 6. GeometryVertexAttributes gives six
 * of them one bit each, from Position at 1 to Binormal at 32, and has no Weight member.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [Flags]
    public enum GeometryVertexAttribute
    {
        Position = 0,
        Normal = 1,
        Texcoord = 2,
        ObjectId = 3,
        Tangent = 4,
        Binormal = 5,
        Weight = 6,
    }

    [Flags]
    public enum GeometryVertexAttributes
    {
        None = 0,
        Position = 1,
        Normal = 2,
        Texcoord = 4,
        ObjectId = 8,
        Tangent = 16,
        Binormal = 32,
    }
}
