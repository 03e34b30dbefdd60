/*
 * Picks geometry and pixel shaders for sprite drawing from a SpriteRendererOptions value. It
 * creates five shader collections from the device's factory at construction, holds them for its
 * lifetime and releases them all in Dispose. PreferShading chooses between the flat and shaded
 * families. For pixel shaders, RenderToGBuffers further selects the G-buffer collection inside the
 * shaded branch.
 */
using System;
namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Used to retrieve geometry and pixel shaders based on certain constellations.
    /// </summary>
    public class SpriteShaderSelector : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShadersGS geometryShadersFlat;
        private SpriteShadersGSShading geometryShadersShaded;
 
        private SpriteShadersPS pixelShadersFlat;
        private SpriteShadersPSShading pixelShadersShaded;
        private SpriteShadersPSGBuffers pixelShadersGBuffers;
 
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="graphicsDevice">Graphics device to use</param>
        public SpriteShaderSelector(Direct3D11GraphicsDevice graphicsDevice)
        {
            // The device is kept so Dispose can return the collections to the same factory that
            // created them.
            this.graphicsDevice = graphicsDevice;
            this.geometryShadersFlat = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersGS>();
            this.pixelShadersFlat = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPS>();
            this.geometryShadersShaded = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersGSShading>();
            this.pixelShadersShaded = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPSShading>();
            this.pixelShadersGBuffers = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPSGBuffers>();
        }
 
        /// <summary>
        /// Releases resources held by this instance
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(geometryShadersFlat);
            this.graphicsDevice.ShaderCollectionFactory.Release(pixelShadersFlat);
            this.graphicsDevice.ShaderCollectionFactory.Release(geometryShadersShaded);
            this.graphicsDevice.ShaderCollectionFactory.Release(pixelShadersShaded);
            this.graphicsDevice.ShaderCollectionFactory.Release(pixelShadersGBuffers);
        }
 
        /// <summary>
        /// Both branches pass the color, size, screen space map, texture coordinate and texture
        /// index flags. Only the shaded collection also receives SourceProvidesNormals, so normals
        /// have no effect when PreferShading is false. AlphaClip, EnableFog and RenderToGBuffers
        /// play no part in choosing the geometry shader.
        /// </summary>
        public GeometryShaderResource GetGeometryShader(ref SpriteRendererOptions options)
        {
            if (options.PreferShading)
            {
                return this.geometryShadersShaded.GetGeometryShader(
                    options.SourceProvidesColor,
                    options.SourceProvidesSize,
                    options.EnableScreenSpaceColorMap,
                    options.EnabledScreenSpaceSizeMap,
                    options.SourceProvidesNormals,
                    options.GenerateTexCoord,
                    options.SourceProvidesTextureIndex);
            }
            else
            {
                return this.geometryShadersFlat.GetGeometryShader(
                    options.SourceProvidesColor,
                    options.SourceProvidesSize,
                    options.EnableScreenSpaceColorMap,
                    options.EnabledScreenSpaceSizeMap,
                    options.GenerateTexCoord,
                    options.SourceProvidesTextureIndex);
            }
        }
 
        /// <summary>
        /// Returns a pixel shader instance
        /// </summary>
        /// <param name="options">Sprite renderer options used to select the shader</param>
        public PixelShaderResource GetPixelShader(ref SpriteRendererOptions options)
        {
            // There are three outcomes: shading with RenderToGBuffers uses the G-buffer
            // collection, shading without it uses the shaded collection, and no shading uses the
            // flat one. Normals are passed only in the two shaded cases.
            if (options.PreferShading)
            {
                if (options.RenderToGBuffers)
                {
                    // The color argument reduces to SourceProvidesColor ||
                    // EnableScreenSpaceColorMap. For example, a source without color but with a
                    // screen space color map gives true, and with neither it gives false.
                    return this.pixelShadersGBuffers.GetPixelShader(
                        !options.SourceProvidesColor && options.EnableScreenSpaceColorMap || options.SourceProvidesColor,
                        options.GenerateTexCoord,
                        options.SourceProvidesTextureIndex,
                        options.AlphaClip,
                        options.SourceProvidesNormals);
                }
                else
                {
                    // Only this forward shaded variant takes EnableFog; the G-buffer and flat
                    // variants do not receive it.
                    return this.pixelShadersShaded.GetPixelShader(
                        options.EnableFog,
                        !options.SourceProvidesColor && options.EnableScreenSpaceColorMap || options.SourceProvidesColor,
                        options.GenerateTexCoord,
                        options.SourceProvidesTextureIndex,
                        options.AlphaClip,
                        options.SourceProvidesNormals);
                }
            }
            else
            {
                // The flat variant receives neither fog nor normals, only the color, texture
                // coordinate, texture index and alpha clip flags.
                return this.pixelShadersFlat.GetPixelShader(
                    !options.SourceProvidesColor && options.EnableScreenSpaceColorMap || options.SourceProvidesColor,
                    options.GenerateTexCoord,
                    options.SourceProvidesTextureIndex,
                    options.AlphaClip);
            }
        }
    }
}
