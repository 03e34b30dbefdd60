/*
 * Sprite rendering switches: which per-sprite data the source supplies, texture coordinate
 * generation, shading, alpha clipping, G-buffer output, screen-space colour and size maps, and
 * fog.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public struct SpriteRendererOptions 
    {
        public bool SourceProvidesNormals;
        public bool SourceProvidesSize;
        public bool SourceProvidesColor;
        public bool SourceProvidesTextureIndex;
        public bool GenerateTexCoord;

        public bool PreferShading;
        public bool AlphaClip;
        public bool RenderToGBuffers;

        public bool EnableScreenSpaceColorMap;
        public bool EnabledScreenSpaceSizeMap;
        public bool EnableFog;
    }
}
