/*
 * Boolean switches for geometry rendering, covering texturing, ids, normals, tessellation and
 * depth-only output, together with a ShadingModel. A default instance leaves every switch false.
 */
using SeldaVik.Core.Graphics.Lights;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct GeometryRendererOptions {
        public bool TexturingEnabled;
        public bool ObjectIdEnabled;
        public bool MaterialIdEnabled;
        public bool FlatNormalsEnabled;
        public bool FlipNormals;
        public bool NormalMappingEnabled;
        public bool SourceProvidesColor;
        public bool TesselationEnabled;
        public bool DepthOnlyRendering;
        public bool SourceProvidesSize;
        public ShadingModel ShadingModel;
    }
}
