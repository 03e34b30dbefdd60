/*
 * Provides render-layer and scene post-processing operators for a Direct3D 11 renderer. Each
 * operator method stores its inputs in fields and returns a delegate (Draw, Apply or Call) that
 * the renderer runs later. That delegate reads the fields when it runs, so the latest operator
 * call on an instance decides what every delegate it returned does. The shading classes bind
 * constant buffers, a sampler and read views, pick a pipeline from a GeometryRendererOptions value
 * and issue draws. The stencil class wraps other layers with a stencil reference. The
 * post-processing classes chain upstream delegates and then register their own effect unit.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SceneRenderer = SeldaVik.Graphics.Direct3D11.SceneRenderer;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11 {

    /// <summary>
    /// Draws one geometry many times in a single instanced draw. Constant buffers and shader
    /// collections are created once in the constructor and released in Dispose. SolidColor stores
    /// the per-evaluation inputs, and Draw or DrawDepthOnly reads them each time the returned
    /// command runs.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class SimpleShadingInstanced : IDisposable {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Holds only the RGB part of diffuseColor, because ToVector3 drops alpha. It is bound to
        /// pixel constant slot 0.
        /// </summary>
        private DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Holds textureTiling for the vertex stage at constant slot 1, so tiling is applied per
        /// vertex rather than per pixel.
        /// </summary>
        private DynamicConstantBuffer texTilingBuffer;
        private SceneRenderer.SimpleShadingShaders shaders;
        private SceneRenderer.InstancedGeometryVertexFetchShaders vertexFetchShaders;
        private SeldaVik.Graphics.Direct3D11.Geometry geometry;
        /// <summary>
        /// Its ElementCount is the instance count passed to DrawInstanced. It is bound as vertex
        /// read view 0 in both the shading and the depth-only paths.
        /// </summary>
        private SeldaVik.Graphics.Direct3D11.StructuredBufferReadView instanceBuffer;
        /// <summary>
        /// Optional. When it is non-null it sets SourceProvidesColor and is bound as vertex read
        /// view 1. When it is null, the shader variant chosen does not expect per-instance colors.
        /// </summary>
        private SeldaVik.Graphics.Direct3D11.StructuredBufferReadView colorBuffer;
        private SharpDX.Color4 diffuseColor;
        private SharpDX.Vector2 textureTiling;
        private SeldaVik.Graphics.Direct3D11.Texture2dReadView diffuseTexture;

        /// <summary>
        /// Throws ArgumentNullException for a null device. The two constant buffers and two shader
        /// collections made here belong to this instance and are released in Dispose.
        /// </summary>
        public SimpleShadingInstanced(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SceneRenderer.SimpleShadingShaders>(SchaderCollectionStorage.Default);
            this.vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SceneRenderer.InstancedGeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Only stores references and returns a command bound to Draw, so nothing is drawn here. A
        /// geometry or instanceBuffer set to null makes the command draw nothing until SolidColor
        /// is called again with both present.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.forward.simpleshadinginstanced", "SimpleShading", "Direct3D11", SubCategory = "RenderLayers.Instanced", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            Geometry geometry,
            StructuredBufferReadView instanceBuffer,
            StructuredBufferReadView colorBuffer,
            [Default(1.0f, 1.0f, 1.0f, 1.0f)]Color4 diffuseColor,
            [Default(1.0f, 1.0f)]Vector2 textureTiling,
            Texture2dReadView diffuseTexture
        ) {
            this.geometry = geometry;
            this.instanceBuffer = instanceBuffer;
            this.colorBuffer = colorBuffer;
            this.diffuseColor = diffuseColor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;

            return RenderLayerItem.Command("Simple Shading Instanced", Draw);
        }

        /// <summary>
        /// Returns without drawing when geometry or instanceBuffer is null. This check also guards
        /// DrawDepthOnly, which dereferences both without checking.
        /// </summary>
        private void Draw(RenderLayerContext layerContext) {
            if (geometry == null || instanceBuffer == null) {
                return;
            }

            if (layerContext.RenderPhase.IsDepthOnly()) {
                this.DrawDepthOnly(layerContext);
                return;
            }


            var graphicsContext = layerContext.GraphicsContext;

            // The same options object chooses both the vertex-fetch binding context and the
            // pipeline. Every flag must therefore be set before either is requested, or the input
            // layout and shaders could disagree.
            var options = new GeometryRendererOptions {
                TexturingEnabled = (diffuseTexture != null)
            };

            if (colorBuffer != null) {
                options.SourceProvidesColor = true;
            }

            // The binding context depends on TexturingEnabled and SourceProvidesColor, so it is
            // fetched only after both flags are final.
            var bindingContext = vertexFetchShaders.GetBindingContext(options);

            // When the geometry cannot be attached with this binding context, nothing is bound,
            // written or drawn for this layer.
            if (graphicsContext.TryAttachGeometry(geometry, bindingContext)) {
                //bindings
                graphicsContext.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
                // The slot numbers here and below (constant buffers 0 and 1, sampler 0, read views
                // 0 and 1) are the contract with the shader collection. Changing one means
                // changing the shaders too.
                graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
                // A linear-wrap sampler lets texture coordinates scaled by textureTiling repeat.
                // For example, a tiling of (4, 2) repeats the texture four times across and twice
                // down.
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);

                //instancing
                graphicsContext.ResourceBindings.AttachBufferReadView(instanceBuffer, 0, ResourceBindingStageFlags.Vertex);

                // The per-instance color buffer shares the vertex stage with the instance buffer,
                // in read slot 1.
                if (colorBuffer != null) {
                    graphicsContext.ResourceBindings.AttachBufferReadView(colorBuffer, 1, ResourceBindingStageFlags.Vertex);
                }

                if (options.TexturingEnabled) {
                    graphicsContext.ResourceBindings.AttachTextureReadView(diffuseTexture, 0, ResourceBindingStageFlags.Pixel);
                }

                graphicsContext.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, options));

                // The buffers are rewritten on every draw, because the same instance may draw
                // different values after each SolidColor call. For example, diffuseColor (1, 0.5,
                // 0, 0.2) writes (1, 0.5, 0), so alpha does not reach the shader.
                graphicsContext.WriteConstantBuffer(materialBuffer, diffuseColor.ToVector3());
                graphicsContext.WriteConstantBuffer(texTilingBuffer, textureTiling);
                // Issues one draw call with one instance per element. A buffer of 100 elements
                // gives 100 instances.
                geometry.DrawInstanced(graphicsContext, instanceBuffer.ElementCount);

                //cleanup
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
                // All three read-view slots are cleared whether or not colorBuffer or a texture
                // was attached. This leaves no view from this layer bound for whatever renders
                // next.
                graphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Vertex);
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// Uses fixed options with no texturing, no per-instance color and an unlit model. Only the
        /// instance buffer is bound, so material and tiling values play no part. Relies on Draw
        /// having already rejected a null geometry or instanceBuffer.
        /// </summary>
        private void DrawDepthOnly(RenderLayerContext layerContext) {
            var graphicsContext = layerContext.GraphicsContext;

            var options = new GeometryRendererOptions {
                DepthOnlyRendering = true,
                TexturingEnabled = false,
                NormalMappingEnabled = false,
                ShadingModel = Core.Graphics.Lights.ShadingModel.Unlit,
                SourceProvidesColor = false,
                TesselationEnabled = false,
            };

            // The binding context is taken from the depth-only options, so the geometry is fetched
            // with a layout for that variant rather than the one used when shading.
            var bindingContext = vertexFetchShaders.GetBindingContext(options);

            if (graphicsContext.TryAttachGeometry(geometry, bindingContext)) {
                graphicsContext.ResourceBindings.AttachBufferReadView(instanceBuffer, 0, ResourceBindingStageFlags.Vertex);
                graphicsContext.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, options));
                geometry.DrawInstanced(graphicsContext, instanceBuffer.ElementCount);

                //cleanup
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
            }
        }

        #region Disposable

        /// <summary>
        /// Disposes only what the constructor created. The geometry, buffers and texture passed to
        /// SolidColor are not disposed here.
        /// </summary>
        public void Dispose() {
            Utilities.SafeDispose(ref materialBuffer);
            Utilities.SafeDispose(ref texTilingBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
        }

        #endregion
    }


    /// <summary>
    /// Non-instanced variant. Each slice of the input spreads is drawn with its own draw call,
    /// world matrix, color, tiling and optional texture.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class SimpleShading : IDisposable {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer materialBuffer;
        private DynamicConstantBuffer texTilingBuffer;
        private SceneRenderer.SimpleShadingShaders shaders;
        private SceneRenderer.GeometryVertexFetchShaders vertexFetchShaders;
        /// <summary>
        /// The spreads are indexed per slice in Draw and DrawDepthOnly. Slice i of geometry is
        /// drawn with slice i of transforms, diffuseColor, textureTiling and diffuseTexture.
        /// </summary>
        private Spread<SeldaVik.Graphics.Direct3D11.Geometry> geometry;
        private Spread<SharpDX.Matrix> transforms;
        private Spread<SharpDX.Color4> diffuseColor;
        private Spread<SharpDX.Vector2> textureTiling;
        private Spread<SeldaVik.Graphics.Direct3D11.Texture2dReadView> diffuseTexture;

        public SimpleShading(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SceneRenderer.SimpleShadingShaders>(SchaderCollectionStorage.Default);
            this.vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SceneRenderer.GeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Stores the five spreads and returns a command bound to Draw. The spreads are read when
        /// the command runs, not when this method is called.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.forward.simpleshading", "SimpleShading", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            Spread<SeldaVik.Graphics.Direct3D11.Geometry> geometry,
            Spread<SharpDX.Matrix> transforms,
            [Default(1.0f, 1.0f, 1.0f, 1.0f)]Spread<SharpDX.Color4> diffuseColor,
            [Default(1.0f, 1.0f)]Spread<SharpDX.Vector2> textureTiling,
            Spread<SeldaVik.Graphics.Direct3D11.Texture2dReadView> diffuseTexture
        ) {
            this.geometry = geometry;
            this.transforms = transforms;
            this.diffuseColor = diffuseColor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;

            return RenderLayerItem.Command("Simple Shading", Draw);
        }

        private void Draw(RenderLayerContext layerContext) {

            if (layerContext.RenderPhase.IsDepthOnly()) {
                this.DrawDepthOnly(layerContext);
                return;
            }

            // The loop count comes from geometry, transforms and diffuseColor only. textureTiling
            // and diffuseTexture are indexed with the same i but do not affect how many slices are
            // drawn.
            var count = SpreadUtilities.SpreadMax(geometry, transforms, diffuseColor);
            var graphicsContext = layerContext.GraphicsContext;

            // The constant buffers and sampler are bound once for the whole loop, and only their
            // contents change per slice. They are bound even when the geometry spread is null and
            // nothing is drawn.
            graphicsContext.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);

            // One options object is reused for every slice. Only TexturingEnabled changes, so each
            // slice selects a textured or untextured variant.
            var options = new GeometryRendererOptions();

            if (geometry != null) {
                for (int i = 0; i < count; i++) {
                    var isTexturingEnabled = diffuseTexture[i] != null;
                    options.TexturingEnabled = isTexturingEnabled;
                    // The binding context is requested again for each slice because the texturing
                    // flag, and with it the required vertex layout, can differ from the previous
                    // slice.
                    var bindingContext = vertexFetchShaders.GetBindingContext(options);

                    // A texture is bound only for slices that have one. For slices without one,
                    // the untextured pipeline is selected, so a view left over from an earlier
                    // slice is not part of that variant.
                    if (isTexturingEnabled) {
                        graphicsContext.ResourceBindings.AttachTextureReadView(diffuseTexture[i], 0, ResourceBindingStageFlags.Pixel);
                    }

                    // The pipeline is set before the geometry attach is tried, so it changes even
                    // for a slice whose geometry cannot be attached.
                    graphicsContext.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, options));

                    if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext)) {
                        // Per-slice values are written just before the draw. For slice 2, this
                        // writes the RGB of diffuseColor[2], then textureTiling[2], then the world
                        // matrix from transforms slice 2.
                        graphicsContext.WriteConstantBuffer(materialBuffer, diffuseColor[i].ToVector3());
                        graphicsContext.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);
                        // GetSliceRef hands the matrix by reference, so the slice is read in place
                        // rather than copied into a local first.
                        layerContext.SetWorldMatrix(graphicsContext, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(graphicsContext);
                    }
                }

                //cleanup
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }


        /// <summary>
        /// Uses the same slice count as Draw but fixed options. Because those options never change,
        /// the binding context is fetched once before the loop instead of once per slice.
        /// </summary>
        private void DrawDepthOnly(RenderLayerContext layerContext) {
            var count = SpreadUtilities.SpreadMax(geometry, transforms, diffuseColor);
            var graphicsContext = layerContext.GraphicsContext;

            var options = new GeometryRendererOptions {
                DepthOnlyRendering = true,
                TexturingEnabled = false,
                NormalMappingEnabled = false,
                ShadingModel = Core.Graphics.Lights.ShadingModel.Unlit,
                SourceProvidesColor = false,
                TesselationEnabled = false,
            };

            var bindingContext = vertexFetchShaders.GetBindingContext(options);

            if (geometry != null) {
                for (int i = 0; i < count; i++) {
                    options.TexturingEnabled = false;

                    graphicsContext.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, options));

                    // Only the world matrix and the draw are needed for depth. Color, tiling and
                    // texture are neither written nor bound in this path.
                    if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext)) {
                        layerContext.SetWorldMatrix(graphicsContext, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(graphicsContext);
                    }
                }
            }
        }

        #region Disposable

        /// <summary>
        /// Returns both shader collections to the factory and disposes the two constant buffers
        /// made in the constructor. The input spreads are left to their owner.
        /// </summary>
        public void Dispose() {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            Utilities.SafeDispose(ref materialBuffer);
            Utilities.SafeDispose(ref texTilingBuffer);
        }

        #endregion
    }

    /// <summary>
    /// Renders a spread of other layers while the stencil reference holds material flags. The scene
    /// renderer can then treat those pixels differently for glow, shadows, shading and planar
    /// reflection.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class StencilBits {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;

        /// <summary>
        /// Filled by Do and read by Apply each time the returned command runs.
        /// </summary>
        private StencilMaterialOptions options;

        public StencilBits(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }


        /// <summary>
        /// Maps the inputs onto options. receiveShadow is inverted into DisableShadowReceiver, and
        /// forceUnlit becomes Unlit.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.stencilbits", "StencilMaterial", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, GlowPassMode glowMode, bool receiveShadow = true, bool forceUnlit = false, bool receivePlaneReflection = true) {
            options.GlowMode = glowMode;
            options.DisableShadowReceiver = !receiveShadow;
            options.Unlit = forceUnlit;
            options.EnablePlanarReflection = receivePlaneReflection;
            this.parentLayers = parentLayers;

            return RenderLayerItem.Command("Set Stencil Materials", Apply);
        }

        private void Apply(RenderLayerContext layerContext) {
            // PixelWrite is always present. The other bits below are OR-ed on according to
            // options.
            SceneRenderer.StencilMaterialBits stencilBits = SceneRenderer.StencilMaterialBits.PixelWrite;

            // GlowMode holds one value, so at most one of ForceToGlowPass and IgnoreInGlowPass is
            // added. Any other mode adds no glow bit. For example, Force with receiveShadow false
            // and other defaults yields PixelWrite | ForceToGlowPass | DisableShadowReceive |
            // AddPlanarReflection.
            if (options.GlowMode == GlowPassMode.Force)
                stencilBits |= (SceneRenderer.StencilMaterialBits.ForceToGlowPass);
            if (options.GlowMode == GlowPassMode.Ignore)
                stencilBits |= (SceneRenderer.StencilMaterialBits.IgnoreInGlowPass);

            if (options.DisableShadowReceiver) {
                stencilBits |= SceneRenderer.StencilMaterialBits.DisableShadowReceive;
            }

            if (options.Unlit) {
                stencilBits |= SceneRenderer.StencilMaterialBits.NoShading;
            }

            if (options.EnablePlanarReflection) {
                stencilBits |= SceneRenderer.StencilMaterialBits.AddPlanarReflection;
            }

            // The previous reference is saved and restored around the parent layers. A StencilBits
            // nested inside parentLayers therefore puts back the outer value, and later layers see
            // the reference that was active before this one.
            var savedBit = layerContext.GraphicsContext.GetStencilReference();
            layerContext.GraphicsContext.SetStencilReference((int)stencilBits);
            // The parent layers run with the same layer context and the device's command encoder.
            // Each one draws while the reference set just above is active.
            parentLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            layerContext.GraphicsContext.SetStencilReference(savedBit);
        }
    }

    /// <summary>
    /// Combines several post-processor delegates into one, so they can be passed where a single
    /// delegate is expected.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class ScenePostProcGroupLayer
    {
        private SceneRenderer.ScenePostProcessorDelegate[] parentLayers;

        [Metadata("flt.library.graphics.direct3d11.layers.postprocgroup", "Group", "Direct3D11", SubCategory = "Scene.PostProcessors", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public SceneRenderer.ScenePostProcessorDelegate Group(params SceneRenderer.ScenePostProcessorDelegate[] parentLayers) {
            this.parentLayers = parentLayers;

            return Apply;
        }

        void Apply(SceneRenderer.IScenePostProcessorRegisterContext layerContext) {
            // Invokes the delegates in array order, skipping null entries. Registration order
            // therefore follows the input order.
            for (int i = 0; i < parentLayers.Length; i++) {
                if (parentLayers[i] != null) {
                    parentLayers[i](layerContext);
                }
            }
        }
    }

    /// <summary>
    /// Owns one BloomUnit created in the constructor and disposed in Dispose. Each Apply call
    /// reconfigures that same unit rather than making a new one.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class Bloom : IDisposable {
        private readonly SceneRenderer.BloomUnit unit;
        private bool enabled;
        private Spread<SceneRenderer.ScenePostProcessorDelegate> postProcessors;

        public Bloom(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException("graphicsDevice");
            }

            unit = new SceneRenderer.BloomUnit(graphicsDevice);
        }

        /// <summary>
        /// Copies the parameters into the unit's effect properties and returns Call. The settings
        /// are shared by every delegate this instance has returned.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.bloom", "Bloom", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public SceneRenderer.ScenePostProcessorDelegate Apply(
            Spread<SceneRenderer.ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled,
            int LevelCount = 4, float LerpValue = 0.3f,
            float Strength = 1.0f, float MinimumBrightness = 0.5f,
            float BlurWidth = 1.0f, 
            SceneRenderer.BloomUnit.BloomMode bloomMode = SceneRenderer.BloomUnit.BloomMode.Simple, 
            SceneRenderer.BloomUnit.BrightPassMode brightPassMode = SceneRenderer.BloomUnit.BrightPassMode.Binary,
            bool addEmissive = false) {
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.BlurWidth = BlurWidth;
            unit.EffectProperties.LerpValue = LerpValue;
            unit.EffectProperties.LevelCount = LevelCount;
            unit.EffectProperties.MinimumBrightness = MinimumBrightness;
            unit.EffectProperties.Strength = Strength;
            unit.EffectProperties.BlurMode = bloomMode;
            unit.EffectProperties.BrightPassMode = brightPassMode;
            unit.EffectProperties.AddEmissive = addEmissive;
            return Call;
        }

        public void Call(SceneRenderer.IScenePostProcessorRegisterContext context) {
            // Upstream processors are registered first and this unit after them. When disabled,
            // the node still passes the upstream chain through unchanged.
            postProcessors.ApplyAll(context);

            if (enabled) {
                context.Register(unit);
            }
        }

        #region Disposable

        /// <summary>
        /// Disposes the unit created in the constructor.
        /// </summary>
        public void Dispose() {
            unit.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Same chaining pattern as Bloom, with a BokehUnit that needs a bokeh texture to be
    /// registered.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class Bokeh : IDisposable {
        private SceneRenderer.BokehUnit unit;
        private bool enabled;
        private Spread<SceneRenderer.ScenePostProcessorDelegate> postProcessors;

        public Bokeh(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException("graphicsDevice");
            }

            unit = new SceneRenderer.BokehUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.bokeh", "Bokeh", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public SceneRenderer.ScenePostProcessorDelegate Apply(
            Spread<SceneRenderer.ScenePostProcessorDelegate> postProcessors,
            [Default(true)] bool enabled, 
            Texture2dReadView bokehTexture,
            float MinimumBlur = 0.5f, float MinimumBrightness = 0.5f, 
            float MaximumRadius = 0.1f, float ColorFallOff = 0.2f,
            float DepthCutOff = 0) {

            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.ColorFallOff = ColorFallOff;
            // The texture is kept in the unit's properties, and Call checks it there.
            unit.EffectProperties.BokehTexture = bokehTexture;
            unit.EffectProperties.DepthCutOff = DepthCutOff;
            unit.EffectProperties.MaxRadius = MaximumRadius;
            unit.EffectProperties.MinBlur = MinimumBlur;
            unit.EffectProperties.MinBright = MinimumBrightness;

            return Call;
        }

        public void Call(SceneRenderer.IScenePostProcessorRegisterContext context) {
            postProcessors.ApplyAll(context);

            // Registers only when enabled and a texture is set. A null texture silently leaves the
            // effect out while upstream processors are still registered.
            if (enabled && unit.EffectProperties.BokehTexture != null) {
                context.Register(unit);
            }
        }

        #region Disposable

        /// <summary>
        /// The unit field is not readonly, so it can be passed by ref to SafeDispose.
        /// </summary>
        public void Dispose() {
            Utilities.SafeDispose(ref unit);
        }

        #endregion
    }

    /// <summary>
    /// Same chaining pattern as Bloom, wrapping one DepthOfFieldUnit that is owned and disposed by
    /// this instance.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class DepthOfField : IDisposable {
        private readonly SceneRenderer.DepthOfFieldUnit unit;
        private bool enabled;
        private Spread<SceneRenderer.ScenePostProcessorDelegate> postProcessors;

        public DepthOfField(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException("graphicsDevice");
            }

            unit = new SceneRenderer.DepthOfFieldUnit(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.scene.postprocessing.depthoffield", "DepthOfField", "Direct3D11", SubCategory = "Scene.PostProcessor", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public SceneRenderer.ScenePostProcessorDelegate Apply(Spread<SceneRenderer.ScenePostProcessorDelegate> postProcessors,
             [Default(true)] bool enabled, float blurSize = 9.0f, bool useTwoPass = true) {
            this.enabled = enabled;
            this.postProcessors = postProcessors;
            unit.EffectProperties.blurSize = blurSize;
            unit.EffectProperties.UseTwoPass = true;
            return Call;
        }

        /// <summary>
        /// Upstream registrations come first. The unit is added only when the last Apply call
        /// passed enabled as true.
        /// </summary>
        public void Call(SceneRenderer.IScenePostProcessorRegisterContext context) {
            postProcessors.ApplyAll(context);

            if (enabled) {
                context.Register(unit);
            }
        }

        #region Disposable

        /// <summary>
        /// Disposes the unit created in the constructor.
        /// </summary>
        public void Dispose() {
            unit.Dispose();
        }

        #endregion
    }
}
