/*
 * Draws one sprite set per Draw call by combining the public settings with an ISpriteSource. Draw
 * turns the settings into SpriteSinkFlags, binds the geometry-stage sampler and screen space maps,
 * and passes the flags to the source's Attach so the source can pick its shaders. It then uploads
 * and binds the texture, slice, clip, fog, radius and color values, sets the world matrix, and
 * lets the source issue the draw. Afterwards it unbinds the read views it used and pops the render
 * state if it pushed one. Public fields are read on every Draw, so a change takes effect on the
 * next call.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SharpDX.Direct3D;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// An renderer used in the scene renderer framework to draw sprite sets
    /// </summary>
    public class SpriteRenderer : IDisposable
    {
        /// <summary>
        /// Gets the texture resource used by the fragment shaders.
        /// </summary>
        public Texture2dReadView textureReadView;
 
        /// <summary>
        /// Gets/Sets the transform to be applied to all sprites drawn by this instance.
        /// </summary>
        public Matrix transform;
        /// <summary>
        /// Gets/Sets the color
        /// </summary>
        public Color4 color;
        /// <summary>
        /// Radius of the sprite
        /// </summary>
        public float radius;
        /// <summary>
        /// Enables alpha clip shader behaviour
        /// </summary>
        public bool enableAlphaClip;
        /// <summary>
        /// Value for alpha clip
        /// </summary>
        public float alphaClipValue;
 
        /// <summary>
        /// Enables lighting
        /// </summary>
        public bool enableShading;
        /// <summary>
        /// Enables fogging of sprites
        /// </summary>
        public bool enableFog;
 
        /// <summary>
        /// Settings for fog params if enabled.
        /// </summary>
        public SeldaVik.Core.Graphics.SceneFogSettings fogSettings;
        /// <summary>
        /// Optional screen space color map read view. Must always provide alpha values, otherwise the sprite will appear non transparent
        /// </summary>
        public Texture2dReadView screenSpaceColorMap;
        /// <summary>
        /// Optional screen space size map read view.
        /// </summary>
        public Texture2dReadView screenSpaceSizeMap;
 
        private Direct3D11GraphicsDevice graphicsDevice;
 
        /// <summary>
        /// Each buffer holds one value written from the matching public field during Draw, so the
        /// buffers carry nothing meaningful between calls.
        /// </summary>
        private DynamicConstantBuffer radiusBuffer;
        private DynamicConstantBuffer colorBuffer;
        private DynamicConstantBuffer clipValueBuffer;
        private DynamicConstantBuffer sliceInfoBuffer;
        private DynamicConstantBuffer fogBuffer;
 
        /// <summary>
        /// Creates a new sprite renderer.
        /// </summary>
        /// <param name="graphicsDevice">Reference to the graphics device used to create this renderer</param>
        public SpriteRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.radiusBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.clipValueBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            this.sliceInfoBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            this.fogBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SeldaVik.Core.Graphics.SceneFogSettings>();
        }
 
        public void Draw(RenderLayerContext layerContext, ISpriteSource spriteSource, RenderState renderState)
        {
            // A null or disabled source skips the whole body, so nothing is pushed, bound or drawn
            // and no pop is needed.
            if (spriteSource != null && spriteSource.Enabled)
            {
                var graphicsContext = layerContext.GraphicsContext;
                if (renderState != null)
                {
                    graphicsContext.PushState(renderState);
                }
 
                // Flags are collected from the settings; for example a texture with ArraySize 4
                // plus enableAlphaClip gives SpriteTexture, SpriteTextureArray and AlphaClip.
                SpriteSinkFlags sinkFlags = SpriteSinkFlags.None;
                if (textureReadView != null)
                {
                    sinkFlags |= SpriteSinkFlags.SpriteTexture;
                    if (textureReadView.ArraySize > 1)
                    {
                        sinkFlags |= SpriteSinkFlags.SpriteTextureArray;
                    }
                }
                if (enableAlphaClip)
                {
                    sinkFlags |= SpriteSinkFlags.AlphaClip;
                }
                if (enableShading)
                {
                    sinkFlags |= SpriteSinkFlags.EnableShading;
                }
                if (enableFog)
                {
                    sinkFlags |= SpriteSinkFlags.EnableFog;
                }
                // Bound to geometry sampler slot 0 on every call, whether or not a screen space
                // map is set.
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SeldaVik.Core.Graphics.SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Geometry);
 
                if (screenSpaceColorMap != null)
                {
                    sinkFlags |= SpriteSinkFlags.ScreenSpaceColorEnabled;
                    // The color map goes to geometry read slot 1 and the size map to slot 0; both
                    // slots are cleared again after the draw.
                    graphicsContext.ResourceBindings.AttachTextureReadView(screenSpaceColorMap, 1, ResourceBindingStageFlags.Geometry);
                }
                if (screenSpaceSizeMap != null)
                {
                    sinkFlags |= SpriteSinkFlags.ScreenSpaceSizeEnabled;
                    graphicsContext.ResourceBindings.AttachTextureReadView(screenSpaceSizeMap, 0, ResourceBindingStageFlags.Geometry);
                }
 
                // Must follow the flag setup, because the source chooses its shaders from these
                // flags; the texture and constant buffer bindings below do not affect that choice.
                spriteSource.Attach(layerContext, sinkFlags);
 
                //bind texture
                if (textureReadView != null)
                {
                    graphicsContext.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);
                    graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SeldaVik.Core.Graphics.SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
                    //bind texture array info
                    if (textureReadView.ArraySize > 1)
                    {
                        // An array texture uploads its slice count to pixel constant slot 2.
                        int dimension = textureReadView.ArraySize;
                        graphicsContext.WriteConstantBuffer(sliceInfoBuffer, ref dimension);
                        graphicsContext.ResourceBindings.AttachConstantBuffer(sliceInfoBuffer, 2, ResourceBindingStageFlags.Pixel);
                    }
                    else if (enableAlphaClip)
                    {//bind alpha clip value
                        // Reached only when the texture has a single slice; with no texture or
                        // with an array texture the clip value is not uploaded, even when
                        // enableAlphaClip is set.
                        graphicsContext.WriteConstantBuffer(this.clipValueBuffer, ref alphaClipValue);
                        graphicsContext.ResourceBindings.AttachConstantBuffer(this.clipValueBuffer, 1, ResourceBindingStageFlags.Pixel);
                    }
                }
                if (enableFog)
                {
                    // Fog settings go to pixel constant slot 3 only when fog is enabled.
                    graphicsContext.WriteConstantBuffer(this.fogBuffer, ref fogSettings);
                    graphicsContext.ResourceBindings.AttachConstantBuffer(this.fogBuffer, 3, ResourceBindingStageFlags.Pixel);
                }
 
                // The same transform is used as the world matrix for every sprite in this draw.
                layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref this.transform);
 
                //set shading information
                graphicsContext.WriteConstantBuffer(this.radiusBuffer, ref radius);
                // Radius goes to geometry constant slot 0 and color to pixel constant slot 0 on
                // every draw, regardless of the flags.
                graphicsContext.ResourceBindings.AttachConstantBuffer(this.radiusBuffer, 0, ResourceBindingStageFlags.Geometry);
                graphicsContext.WriteConstantBuffer(this.colorBuffer, ref color);
                graphicsContext.ResourceBindings.AttachConstantBuffer(this.colorBuffer, 0, ResourceBindingStageFlags.Pixel);
 
                // Called after every binding above, so the source's own draw sees all of them.
                spriteSource.Draw(layerContext);
                // Clears geometry read slots 0 and 1 (the size and color maps) and pixel read slot
                // 0 (the sprite texture), so these views are not left bound for whatever draws
                // next.
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Geometry);
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);
 
                if (renderState != null)
                {
                    graphicsContext.PopState();
                }
            }
        }
 
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Frees only the five constant buffers; the graphics device passed to the constructor
            // is not disposed here.
            SeldaVik.Core.Utilities.SafeDispose(ref this.fogBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.radiusBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.colorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.clipValueBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.sliceInfoBuffer);
        }
    }
}
