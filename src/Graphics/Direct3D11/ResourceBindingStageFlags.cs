/*
 * Shader stages a resource binds to, as bits. BasicPipeline is Vertex | Pixel = 17, AllPipeline
 * covers every stage except Compute for 31, and All adds Compute for 63.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    [Flags]
    public enum ResourceBindingStageFlags {
        None = 0,
        Vertex = 1,
        Hull = 2,
        Domain = 4,
        Geometry = 8,
        Pixel = 16,
        Compute = 32,
        BasicPipeline = Vertex | Pixel,
        AllPipeline = Vertex | Hull | Domain | Geometry | Pixel,
        All = Vertex | Hull | Domain | Geometry | Pixel | Compute,
    }
}
