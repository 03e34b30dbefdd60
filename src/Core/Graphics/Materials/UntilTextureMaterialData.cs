using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Core.Graphics.Materials
{
    /// <summary>
    /// Sequential layout: the Guid comes first and is followed by the Color4, as the memory layout
    /// expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct UntilTextureMaterialData
    {
        /// <summary>
        /// The texture id. Id of the texture being used
        /// </summary>
        public Guid TextureId;

        /// <summary>
        /// The tint colour that goes with the texture.
        /// </summary>
        public Color4 Color;
    }
}
