/*
 * Bit flags describing a sprite sink's texture, clipping, shading, screen-space and fog setup. All
 * seven bits together give 127.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    [Flags]
    public enum SpriteSinkFlags {
        None=0,
        SpriteTexture=1,
        SpriteTextureArray=2,
        AlphaClip=4,
        EnableShading=8,
        ScreenSpaceColorEnabled=16,
        ScreenSpaceSizeEnabled=32,
        EnableFog=64,
    }
}
