/*
 * Runs the lighting half of a Direct3D 11 deferred pipeline: it owns the G-buffer and a 16-bit
 * float shaded target sized by SetTargetBuffer, frames the G-buffer fill with BeginGBufferPass and
 * EndGBufferPass, and then lights the result. SetupLightsAndShadows sorts enabled lights into
 * three lists: shadow-casting spot and directional lights, which get a freshly rendered shadow
 * map, light-map lights, and plain lights. AttachLights then culls the plain lights into the
 * shared light processor. ApplyShading does not draw; it queues commands on the device's command
 * encoder, and those commands read the light lists and shadow passes only when they run, so those
 * must not be rebuilt until the queue has executed.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Collections;
using SeldaVik.Library.Graphics.Direct3D11.RenderScene;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Holds the size-dependent targets, five dynamic constant buffers and the per-frame light
    /// lists, all reused across frames; only the shadow passes are recreated, on each
    /// SetupLightsAndShadows call.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DefferedRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DefferedLightsShaders lightShaders;
        /// <summary>
        /// Ray-marched shader variants, used only for the additive volumetric pass of shadowed
        /// directional lights.
        /// </summary>
        private DefferedLightsShadersRayDepth lightShadersRayDepth;
        /// <summary>
        /// Supplies the unlit blit's NoBlendUnlit state and is handed to DefferedRenderState, which
        /// every light command shares.
        /// </summary>
        private StencilTestStates stencilStates;

        /// <summary>
        /// Receives the culled plain lights; its per-type counts decide which batched light
        /// commands ApplyShading queues, and Prepare uploads and binds its data.
        /// </summary>
        private SceneLightProcessor lightProcessor;
        private SeldaVik.Library.Graphics.Direct3D11.RenderScene.BlitUnlitRenderCommand blitUnlitCommand;

        private EnvironmentMapRenderCommand environmentRenderCommand;
        private DirectionalRenderCommand directionalRenderCommand;
        private PointLightRenderCommand pointRenderCommand;
        private SpotLightRenderCommand spotRenderCommand;

        /// <summary>
        /// Bound in BeginGBufferPass and released in DetachCamera; the two calls must be paired.
        /// </summary>
        private CameraBinder cameraBinder = new CameraBinder();
        /// <summary>
        /// Derived from the target size in SetTargetBuffer, uploaded to tileConstantBuffer in
        /// Prepare, and also the source of the point-light command's render size.
        /// </summary>
        private TileData tileData;

        private ScenePostProcessorRegisterContext postProcessorRegister;
        private ScenePostProcessorContext postProcessorContext;

        private DefferedFrameBuffer frameBuffer;
        /// <summary>
        /// Lighting result; while lighting it is the only colour target, and the point-light
        /// command writes to it through its unordered view.
        /// </summary>
        private RenderTargetWithReadView shadedTarget;

        /// <summary>
        /// Every buffer's contents are rewritten before each draw that reads it. Slots: shadow
        /// settings 9, light 0, volumetric 1, light map 8; the tile buffer goes to the point-light
        /// command.
        /// </summary>
        private DynamicConstantBuffer shadowSettingsBuffer;
        private DynamicConstantBuffer lightConstantBuffer;
        private DynamicConstantBuffer volumetricConstantBuffer;
        private DynamicConstantBuffer lightMapConstantBuffer;
        private DynamicConstantBuffer tileConstantBuffer;

        /// <summary>
        /// Shared by reference with the environment and light commands; reset at the start of
        /// ApplyShading and applied then restored around each separate-pass draw.
        /// </summary>
        private DefferedRenderState currentState;

        /// <summary>
        /// Filled by the caller and indexed by DensityVolumeIndex; while it is empty, no volumetric
        /// light uses a density volume.
        /// </summary>
        public Spread<Texture3dReadView> densityVolumes = new Spread<Texture3dReadView>(0);
        /// <summary>
        /// Filled by the caller and indexed by IntensityTextureIndex; while it is empty, no light
        /// is placed in mapLights.
        /// </summary>
        public Spread<Texture2dReadView> lightMaps = new Spread<Texture2dReadView>(0);

        /// <summary>
        /// Enabled lights that get neither a shadow map nor a light-map pass, including every point
        /// light; AttachLights culls them.
        /// </summary>
        private List<Light> nonShadowLights = new List<Light>();
        /// <summary>
        /// Spot or directional lights without shadows whose intensity map is on; ApplyLightMap
        /// draws each one in its own pass.
        /// </summary>
        private List<Light> mapLights = new List<Light>();
        /// <summary>
        /// One view-projection per map light, filled in the same order as mapLights.
        /// </summary>
        private List<Matrix> lightmapviewprojection = new List<Matrix>();

        /// <summary>
        /// One shadow map pass per shadow-casting spot or directional light; its index is the one
        /// handed to ApplyShadowLight.
        /// </summary>
        private List<ShadowmapRenderPass> shadowPass = new List<ShadowmapRenderPass>();

        #region structs

        /// <summary>
        /// Constant layout for the volumetric pass; field order and types define the bytes
        /// WriteConstantBuffer uploads, so they must match the shader's declaration.
        /// </summary>
        private struct VolumetricData
        {
            public Matrix VolumeDensityTransform;
            public float scatteringFactor;
            public float densityVolumeFactor;
            public float lightIntensityModifier;
        }

        /// <summary>
        /// Constant layout for intensity maps at slot 8; both matrices are stored transposed, like
        /// every matrix this class uploads.
        /// </summary>
        private struct LightMapData
        {
            public Matrix textureMapViewProjection;
            public Matrix textureMapTransform;
            public float textureMapIntensity;
        }

        /// <summary>
        /// Constant layout for shadows at slot 9; shadowMapSize packs the width and height followed
        /// by their reciprocals.
        /// </summary>
        private struct ShadowData
        {
            public Matrix shadowViewProjection;
            public Vector4 shadowMapSize;
            public float ShadowBias;
            public float InverseShadowStrength;
            public float FilterWidth;
        }

        /// <summary>
        /// Tile constants: the target size as integers and as floats, plus the float reciprocals.
        /// </summary>
        private struct TileData
        {
            public uint width;
            public uint height;
            public Vector2 fSize;
            public Vector2 invfSize;
        }

        #endregion structs

        /// <summary>
        /// Only graphicsDevice is null-checked, but lightShaders and stencilStates are dereferenced
        /// below, so they must be non-null too. The constructor creates only size-independent
        /// resources; SetTargetBuffer must run before anything touches frameBuffer or shadedTarget.
        /// </summary>
        public DefferedRenderer(Direct3D11GraphicsDevice graphicsDevice, DefferedLightsShaders lightShaders, DefferedLightsShadersRayDepth lightShadersRayDepth, StencilTestStates stencilStates)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.lightShaders = lightShaders;
            this.lightShadersRayDepth = lightShadersRayDepth;
            this.stencilStates = stencilStates;

            lightProcessor = new SceneLightProcessor(this.graphicsDevice);
            postProcessorRegister = new ScenePostProcessorRegisterContext();
            postProcessorContext = new ScenePostProcessorContext(this.graphicsDevice);

            // Command States
            currentState = new DefferedRenderState(this.stencilStates);

            // Constant buffers
            shadowSettingsBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ShadowData>();
            // Sized from the SpotLight layout and also reused for directional light data.
            lightConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SpotLight>();
            volumetricConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<VolumetricData>();
            lightMapConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<LightMapData>();
            tileConstantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<TileData>();

            blitUnlitCommand = new BlitUnlitRenderCommand(this.graphicsDevice, this.stencilStates.NoBlendUnlit);

            // The light commands share currentState and the shader set; the point command also
            // gets tileConstantBuffer for its tiled variant.
            environmentRenderCommand = new EnvironmentMapRenderCommand(this.graphicsDevice, this.lightShaders, currentState);
            directionalRenderCommand = new DirectionalRenderCommand(this.lightShaders.SimpleDirectional(), currentState);
            pointRenderCommand = new PointLightRenderCommand(this.lightShaders.SimplePoint(), this.lightShaders.PointQuad(), this.lightShaders.PointTiled(), this.tileConstantBuffer, currentState);
            spotRenderCommand = new SpotLightRenderCommand(this.lightShaders.SimpleSpot(), currentState);
        }

        /// <summary>
        /// Recreates both targets only when the size changes or none exists yet, and refreshes
        /// tileData on every call.
        /// </summary>
        public void SetTargetBuffer(Size2 size)
        {
            // Ignore if same size
            if (frameBuffer != null && frameBuffer.Size != size)
            {
                // Both targets are dropped together, so the G-buffer and the shaded target always
                // share one size.
                SeldaVik.Core.Utilities.SafeDispose(ref frameBuffer);
                SeldaVik.Core.Utilities.SafeDispose(ref shadedTarget);
            }

            if (frameBuffer == null)
                frameBuffer = new DefferedFrameBuffer(graphicsDevice, size, true);

            if (shadedTarget == null)
            {
                // Four 16-bit float channels with unordered access for the point-light command;
                // the using block disposes the temporary wrapper, and the class keeps only
                // shadedTarget.
                using (var renderTarget = graphicsDevice.ResourceFactory.CreateRenderTargetWithUavAccess(size, SharpDX.DXGI.Format.R16G16B16A16_Float, false))
                    shadedTarget = RenderTargetWithReadView.FromRenderTarget(renderTarget, true);
            }

            tileData.width = (uint)size.Width;
            tileData.height = (uint)size.Height;
            tileData.fSize.X = size.Width;
            tileData.fSize.Y = size.Height;
            // Component-wise reciprocal: an 800x600 target gives invfSize (0.00125, about
            // 0.001667).
            tileData.invfSize = 1.0f / tileData.fSize;
        }

        public DefferedFrameBuffer GBuffers { get { return frameBuffer; } }
        /// <summary>
        /// Valid only after SetTargetBuffer; shadedTarget is null before that.
        /// </summary>
        public Texture2dReadView ShadedTexture { get { return shadedTarget.ReadView; } }
        public Texture2dRenderView ShadedTextureWriteView { get { return shadedTarget.RenderView; } }

        /// <summary>
        /// Puts the layer context into the G-buffer phase at the G-buffer size, clears colour to
        /// black and depth to 1.0, then binds the camera with the G-buffer size and the camera's
        /// own AutoAspectRatio flag. EndGBufferPass must follow, and DetachCamera later.
        /// </summary>
        public void BeginGBufferPass(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera)
        {
            layerContext.RenderPhase = RenderPhaseType.GBuffer;
            layerContext.SetFrameBufferSize(graphicsContext, frameBuffer.Size);

            this.frameBuffer.BeginPass(graphicsContext, Color4.Black, 1.0f);
            this.cameraBinder.Begin(graphicsContext, layerContext, camera, frameBuffer.Size, camera.AutoAspectRatio);
        }

        public void EndGBufferPass(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext)
        {
            this.frameBuffer.EndPass(graphicsContext);
        }

        /// <summary>
        /// Kept apart from EndGBufferPass so the camera can stay bound after the G-buffer pass
        /// ends, until the caller releases it.
        /// </summary>
        public void DetachCamera(Direct3D11GraphicsContext graphicsContext, RenderLayerContext layerContext, Camera camera)
        {
            this.cameraBinder.End(graphicsContext, layerContext, camera);
        }

        /// <summary>
        /// Runs as a queued command before the ApplyLightMap passes, so each pass finds its buffers
        /// and the wrap sampler already bound and only rewrites buffer contents.
        /// </summary>
        public void SetupLightMaps(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(lightMapConstantBuffer, 8, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachConstantBuffer(lightConstantBuffer, 0, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 15, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Queued before the ApplyShadowLight passes. Slot 0 (light constants) is left bound by
        /// SetupLightMaps, which ApplyShading always queues first.
        /// </summary>
        public void SetupShadowLights(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(shadowSettingsBuffer, 9, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachConstantBuffer(volumetricConstantBuffer, 1, ResourceBindingStageFlags.Compute | ResourceBindingStageFlags.Pixel);
        }
        
        /// <summary>
        /// Rebuilds all per-frame light state: disposes the old shadow passes, clears the lists,
        /// then sorts every enabled light. A spot or directional light with CastShadows gets a new
        /// ShadowmapRenderPass whatever its intensity-map setting. One without shadows goes to
        /// mapLights only if its intensity map is on and lightMaps is non-empty. Every other
        /// enabled light, including every point light, goes to nonShadowLights. Disabled lights are
        /// skipped, and the shadow maps are rendered at the end.
        /// </summary>
        public void SetupLightsAndShadows(Camera camera, IReadOnlyList<Spread<Light>> lights, Spread<RenderLayerItem> opaqueLayers, RenderLayerContext layerContext)
        {
            DisposeShadowPasses();
            shadowPass.Clear();
            lightmapviewprojection.Clear();
            nonShadowLights.Clear();
            mapLights.Clear();

            for (int i = 0; i < lights.Count; i++)
            {
                var spread = lights[i];
                for (int j = 0; j < spread.SliceCount; j++)
                {
                    Light light = spread[j];
                    if (light.Enabled)
                    {
                        if (light.LightType != LightType.Point && light.CastShadows)
                        {
                            if (light.LightType == LightType.Spot)
                            {
                                Camera spotCamera = light.GetSpotLightCamera(0.5f);
                                ShadowmapRenderPass shadowPass = new ShadowmapRenderPass(graphicsDevice, light, spotCamera);
                                this.shadowPass.Add(shadowPass);
                            }
                            if (light.LightType == LightType.Directional)
                            {
                                Camera directionalCamera;
                                // The Camera and Depth fit modes fit the orthographic shadow
                                // camera to the viewing camera's view-projection; any other mode
                                // uses the user bounding box. InflateBounds applies in both cases.
                                if (light.ShadowMapSettings.FitMode == ShadowFitMode.Camera || light.ShadowMapSettings.FitMode == ShadowFitMode.Depth)
                                    directionalCamera = ShadowMapUtilities.CreateOrthographicShadowCamera(light.Direction, camera.ViewMatrix * camera.ProjectionMatrix, light.ShadowMapSettings.InflateBounds);
                                else
                                    directionalCamera = ShadowMapUtilities.CreateOrthographicShadowCamera(light.Direction, light.ShadowMapSettings.FitUserBoundingBox, light.ShadowMapSettings.InflateBounds);
                                ShadowmapRenderPass shadowPass = new ShadowmapRenderPass(graphicsDevice, light, directionalCamera);
                                this.shadowPass.Add(shadowPass);
                            }
                        }
                        else
                        {
                            // Reached by lights without shadows and by every point light; point
                            // lights always take the else branch.
                            if (lights[i][j].LightType != LightType.Point && lights[i][j].IntensityMapSettings.Enabled && lightMaps.SliceCount > 0) 
                            {
                                this.mapLights.Add(lights[i][j]);
                            }
                            else
                            {
                                this.nonShadowLights.Add(lights[i][j]);
                            }  
                        }
                    }
                }
            }

            // Builds the projection each map light samples its texture through: spot lights use
            // the same spot camera as shadows, and directional lights use the same fitting rule,
            // but against layerContext.Camera rather than the camera argument.
            for (int i = 0; i < mapLights.Count; i++)
            {
                Light light = mapLights[i];
                if (light.LightType == LightType.Spot)
                {
                    Camera spotCamera = light.GetSpotLightCamera(0.5f);
                    this.lightmapviewprojection.Add(spotCamera.ViewMatrix * spotCamera.ProjectionMatrix);
                }
                if (light.LightType == LightType.Directional)
                {
                    Camera directionalCamera;
                    if (light.ShadowMapSettings.FitMode == ShadowFitMode.Camera || light.ShadowMapSettings.FitMode == ShadowFitMode.Depth)
                        directionalCamera = ShadowMapUtilities.CreateOrthographicShadowCamera(light.Direction, layerContext.Camera.ViewMatrix * layerContext.Camera.ProjectionMatrix, light.ShadowMapSettings.InflateBounds);
                    else
                        directionalCamera = ShadowMapUtilities.CreateOrthographicShadowCamera(light.Direction, light.ShadowMapSettings.FitUserBoundingBox, light.ShadowMapSettings.InflateBounds);
                    this.lightmapviewprojection.Add(directionalCamera.ViewMatrix * directionalCamera.ProjectionMatrix);
                }
            }

            // The shadow maps are encoded now, before ApplyShading queues the shadow passes that
            // sample them.
            for (int i = 0; i < shadowPass.Count; i++)
            {
                ShadowmapRenderPass pass = shadowPass[i];
                pass.Render(graphicsDevice.CommandEncoder, layerContext, opaqueLayers);
            }
        }

        /// <summary>
        /// Culls nonShadowLights against the frustum into the light processor, whose per-type
        /// counts then steer ApplyShading. Call it after SetupLightsAndShadows fills the list and
        /// before ApplyShading.
        /// </summary>
        public void AttachLights(Direct3D11GraphicsContext graphicsContext, Spread<RenderLayerItem> opaqueLayers, RenderLayerContext layerContext, IReadOnlyList<Spread<Light>> lights, BoundingFrustum frustum)
        {
            lightProcessor.ApplyCulledLights(nonShadowLights, frustum);
        }

        #region render techniques with separate passes

        /// <summary>
        /// Draws one shadowed light as its own pass: it uploads shadow, light and optional
        /// intensity-map constants, picks a pipeline by light type, map mode and filter, binds the
        /// filter samplers and the shadow map, and draws. Directional lights with volumetrics then
        /// get an additive ray-marched pass. Any non-directional light is treated as spot, which
        /// matches shadowPass holding only those two types.
        /// </summary>
        private void ApplyShadowLight(Direct3D11GraphicsContext graphicsContext, int i)
        {
            Light light = shadowPass[i].Light;
            Texture2dReadView shadowMap = shadowPass[i].ShadowMap;

            // shadowMapSize example: a 2048x1024 map gives (2048, 1024, 0.00048828125,
            // 0.0009765625). InverseShadowStrength is always 0 here.
            var shadows = new ShadowData()
            {
                shadowViewProjection = Matrix.Transpose(this.shadowPass[i].ViewProjection),
                shadowMapSize = new Vector4(shadowMap.Size.Width, shadowMap.Size.Height, 1.0f / shadowMap.Size.Width, 1.0f / shadowMap.Size.Height),
                ShadowBias = light.ShadowMapSettings.Bias,
                InverseShadowStrength = 0.0f,
                FilterWidth = light.ShadowMapSettings.FilterWidth
            };

            graphicsContext.WriteConstantBuffer<ShadowData>(shadowSettingsBuffer, ref shadows);

            if (light.LightType == LightType.Directional)
            {
                var lightConstantBufferView = light.GetDirectionalForInterop();
                graphicsContext.WriteConstantBuffer<DirectionalLight>(lightConstantBuffer, ref lightConstantBufferView);

                // The intensity map is projected through the shadow camera's view-projection, so
                // the light map and the shadow map share one projection.
                if (light.IntensityMapSettings.Enabled)
                {
                    Texture2dReadView map = lightMaps[light.IntensityMapSettings.IntensityTextureIndex];
                    var lightMap = new LightMapData()
                    {
                        textureMapIntensity = light.IntensityMapSettings.IntensityFactor,
                        textureMapTransform = Matrix.Transpose(light.IntensityMapSettings.TextureTilingTransform),
                        textureMapViewProjection = Matrix.Transpose(this.shadowPass[i].ViewProjection)
                    };
                    graphicsContext.WriteConstantBuffer<LightMapData>(lightMapConstantBuffer, ref lightMap);
                    graphicsContext.ResourceBindings.AttachTextureReadView(map, 0, ResourceBindingStageFlags.Pixel);

                    graphicsContext.SetPipelineState(lightShaders.DirectionalLightMap_Shadow(light.IntensityMapSettings.Mode, light.ShadowMapSettings.Filter));
                }
                else
                {
                    graphicsContext.SetPipelineState(lightShaders.DirectionalShadow(light.ShadowMapSettings.Filter));
                }
            }
            else//spot
            {
                var lightConstantBufferView = light.GetSpotLightForInterop();
                graphicsContext.WriteConstantBuffer<SpotLight>(lightConstantBuffer, ref lightConstantBufferView);

                if (light.IntensityMapSettings.Enabled)
                {
                    Texture2dReadView map = lightMaps[light.IntensityMapSettings.IntensityTextureIndex];
                    var lightMap = new LightMapData()
                    {
                        textureMapIntensity = light.IntensityMapSettings.IntensityFactor,
                        textureMapTransform = Matrix.Transpose(light.IntensityMapSettings.TextureTilingTransform),
                        textureMapViewProjection = Matrix.Transpose(this.shadowPass[i].ViewProjection)
                    };
                    graphicsContext.WriteConstantBuffer<LightMapData>(lightMapConstantBuffer, ref lightMap);
                    graphicsContext.ResourceBindings.AttachTextureReadView(map, 0, ResourceBindingStageFlags.Pixel);

                    graphicsContext.SetPipelineState(lightShaders.SpotLightMap_Shadow(light.IntensityMapSettings.Mode, light.ShadowMapSettings.Filter));
                }
                else
                {
                    graphicsContext.SetPipelineState(lightShaders.SpotShadow(light.ShadowMapSettings.Filter));
                }
            }

            // support the different filters
            if (light.ShadowMapSettings.Filter == ShadowFilter.None)
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);
            }
            else if (light.ShadowMapSettings.Filter == ShadowFilter.ContactHardening)
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointShadowSampler), 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointComparisonShadowSampler), 1, ResourceBindingStageFlags.Pixel);
            }
            else if(light.ShadowMapSettings.Filter == ShadowFilter.PcfGather3x3 ||
                light.ShadowMapSettings.Filter == ShadowFilter.PcfGather5x5 ||
                light.ShadowMapSettings.Filter == ShadowFilter.PcfGather7x7 ||
                light.ShadowMapSettings.Filter == ShadowFilter.PcfGather9x9)
            {
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearComparisonShadowSampler), 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {
                // Covers every filter value not tested above.
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Pixel);
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 1, ResourceBindingStageFlags.Pixel);
            }
            // Pixel slot 90 keeps the shadow map clear of slot 0, which the intensity map and the
            // density volume use.
            graphicsContext.ResourceBindings.AttachTextureReadView(shadowMap, 90, ResourceBindingStageFlags.Pixel);

            // The shared state is applied for this draw only and restored right after, so the
            // volumetric pass below runs under its own pushed AddAll state.
            currentState.Apply(graphicsContext);

            // Three vertices with no vertex buffer, relying on the null triangle-list layout
            // attached in Prepare.
            graphicsContext.DrawPoints(3, 0);

            currentState.Restore(graphicsContext);

            // Spot lights never get the volumetric pass, even with VolumetricSettings enabled.
            if (light.VolumetricSettings.Enabled && light.LightType == LightType.Directional)
            {
                VolumetricData volumetricData = new VolumetricData()
                {
                    densityVolumeFactor = light.VolumetricSettings.DensityVolumeFactor,
                    scatteringFactor = light.VolumetricSettings.ScatteringFactor,
                    VolumeDensityTransform = Matrix.Transpose(light.VolumetricSettings.VolumeDensityTransform),
                    lightIntensityModifier = light.VolumetricSettings.LightIntensityModifier
                };

                graphicsContext.WriteConstantBuffer<VolumetricData>(volumetricConstantBuffer, ref volumetricData);
                // Rebinds sampler slot 0, replacing whatever the filter selection put there.
                graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

                // The density volume is used only when it is enabled, at least one volume is
                // supplied and the indexed entry is non-null; otherwise the shader variant without
                // a volume is chosen.
                bool enableVolume = light.VolumetricSettings.EnableDensityVolume && this.densityVolumes.SliceCount > 0;
                if (enableVolume)
                {
                    Texture3dReadView volume = this.densityVolumes[light.VolumetricSettings.DensityVolumeIndex];
                    if (volume != null)
                    {
                        graphicsContext.ResourceBindings.AttachTextureReadView(volume, 0, ResourceBindingStageFlags.Pixel);
                    }
                    else enableVolume = false;
                }

                // The integer setting is cast straight to the StepCount enum to select a variant.
                var rayStepCount = (DefferedLightsShadersRayDepth.StepCount)light.VolumetricSettings.rayStepCount;
                graphicsContext.SetPipelineState(this.lightShadersRayDepth.Directional(enableVolume, rayStepCount));

                // The pushed AddAll state adds the scattering onto the already lit target, and
                // PopState brings back the previous state.
                graphicsContext.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll));
                graphicsContext.DrawPoints(3, 0);
                graphicsContext.PopState();
                // Clears pixel slot 0, which may hold the density volume or the intensity map,
                // before the next pass.
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// Draws one shadowless map light as its own pass. index selects from both mapLights and
        /// lightmapviewprojection; each spot or directional map light added exactly one matrix in
        /// the same loop order, so the two lists line up. Unlike ApplyShadowLight, the shared state
        /// is applied before any upload and restored only after the texture is detached.
        /// </summary>
        private void ApplyLightMap(Direct3D11GraphicsContext graphicsContext, int index)
        {
            currentState.Apply(graphicsContext);

            Light light = this.mapLights[index];

            // mapLights holds only lights sorted while lightMaps was non-empty, and
            // IntensityTextureIndex must address one of its entries.
            Texture2dReadView map = lightMaps[light.IntensityMapSettings.IntensityTextureIndex];
            var lightMap = new LightMapData()
            {
                textureMapIntensity = light.IntensityMapSettings.IntensityFactor,
                textureMapTransform = Matrix.Transpose(light.IntensityMapSettings.TextureTilingTransform),
                textureMapViewProjection = Matrix.Transpose(this.lightmapviewprojection[index])
            };
            graphicsContext.WriteConstantBuffer<LightMapData>(lightMapConstantBuffer, ref lightMap);
            graphicsContext.ResourceBindings.AttachTextureReadView(map, 0, ResourceBindingStageFlags.Pixel);
            
            if (light.LightType == LightType.Directional)
            {
                var lightConstantBufferView = light.GetDirectionalForInterop();
                graphicsContext.WriteConstantBuffer<DirectionalLight>(lightConstantBuffer, ref lightConstantBufferView);
                graphicsContext.SetPipelineState(lightShaders.DirectionalLightMap(light.IntensityMapSettings.Mode));
            }
            else//spot
            {
                var lightConstantBufferView = light.GetSpotLightForInterop();
                graphicsContext.WriteConstantBuffer<SpotLight>(lightConstantBuffer, ref lightConstantBufferView);
                graphicsContext.SetPipelineState(lightShaders.SpotLightMap(light.IntensityMapSettings.Mode));
            }
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);

            currentState.Restore(graphicsContext);
        }

        #endregion render techniques with separate passes

        /// <summary>
        /// The first command ApplyShading queues: it uploads and binds the culled lights, uploads
        /// tileData, pushes a frame buffer of the G-buffer's read-only depth view and the shaded
        /// target, clears that target to black and sets a null layout for the vertex-free draws.
        /// The push lasts until CleanUp pops it.
        /// </summary>
        private void Prepare(Direct3D11GraphicsContext graphicsContext)
        {
            // The read-only depth view lets depth stay bound during lighting while only the shaded
            // target is written.
            var frameBuffer = FrameBufferView.FromDepthAndRenderViews(GBuffers.ReadonlyDepthView, new[] { shadedTarget.RenderView });

            lightProcessor.Write(graphicsContext);
            lightProcessor.Attach(graphicsContext);

            graphicsContext.WriteConstantBuffer<TileData>(tileConstantBuffer, this.tileData);

            graphicsContext.PushFrameBuffer(frameBuffer);

            graphicsContext.ClearRenderTarget(shadedTarget.RenderView, Color.Black);
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
        }

        /// <summary>
        /// Queued after the unlit blit, so the blit runs before the G-buffers are bound for
        /// reading.
        /// </summary>
        private void AttachGuffers(Direct3D11GraphicsContext graphicsContext)
        {
            GBuffers.AttachGBuffersForRead(graphicsContext);
        }

        /// <summary>
        /// Queued last, so every lighting draw happens inside the frame buffer pushed by Prepare.
        /// </summary>
        private void CleanUp(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.PopFrameBuffer();
        }

        /// <summary>
        /// ApplyShading never queues this, so the caller must call it to unbind the G-buffers
        /// attached there.
        /// </summary>
        public void DetachGBuffers(Direct3D11GraphicsContext graphicsContext)
        {
            GBuffers.DetachGBuffersForRead(graphicsContext);
        }

        /// <summary>
        /// Only queues work on the command encoder; nothing is drawn until those commands run. The
        /// batched directional, point and spot commands are added only when the light processor
        /// counts any such lights, and the environment command only when a map is given.
        /// SetupLightsAndShadows and AttachLights must already have run for this frame.
        /// </summary>
        public void ApplyShading(Texture2dReadView environmentMap, Texture2dReadView irradianceMap, SceneRenderOptions renderOptions)
        {
            // Resets the state every light command shares before any of them is queued.
            currentState.Reset();

            var prepareCommand = new GraphicsCommand { Id = Guid.Empty, Name = "Prepare Data", Task = Prepare };
            graphicsDevice.CommandEncoder.PushCommand(ref prepareCommand);

            blitUnlitCommand.SetResources(GBuffers.DiffuseRoughView);
            graphicsDevice.CommandEncoder.PushBaseCommand(blitUnlitCommand);

            var attachCommand = new GraphicsCommand { Id = Guid.Empty, Name = "Attach GBuffers", Task = AttachGuffers };
            graphicsDevice.CommandEncoder.PushCommand(ref attachCommand);

            if (environmentMap != null)
            {
                environmentRenderCommand.SetResources(environmentMap, irradianceMap);
                graphicsDevice.CommandEncoder.PushBaseCommand(environmentRenderCommand);
            }

            if (lightProcessor.DirectionalLightCount > 0)
            {
                graphicsDevice.CommandEncoder.PushBaseCommand(directionalRenderCommand);
            }

            if (lightProcessor.PointLightCount > 0)
            {
                // The point command takes its size from tileData and writes through the shaded
                // target's unordered view, which SetTargetBuffer created with UAV access.
                pointRenderCommand.Optimization = renderOptions.PointLightOptimization;
                pointRenderCommand.RenderSize = new Size2((int)this.tileData.width, (int)this.tileData.height);
                pointRenderCommand.TextureUnorderedView = shadedTarget.UnorderedView;
                pointRenderCommand.LightCount = lightProcessor.PointLightCount;
                graphicsDevice.CommandEncoder.PushBaseCommand(pointRenderCommand);
            }

            if (lightProcessor.SpotLightCount > 0)
                graphicsDevice.CommandEncoder.PushBaseCommand(spotRenderCommand);

            var lightMapCommand = new GraphicsCommand { Id = Guid.Empty, Name = "Setup Light maps", Task = SetupLightMaps };
            // Queued even when there are no map lights, which also keeps the light constants bound
            // at slot 0 for the shadow passes.
            graphicsDevice.CommandEncoder.PushCommand(ref lightMapCommand);
            for (int i = 0; i < mapLights.Count; i++)
            {
                // Copies the loop variable: a for-loop variable is shared across iterations, so a
                // lambda capturing i would see mapLights.Count by the time it runs.
                int index = i;
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Light map :" + i, ctx => ApplyLightMap(ctx, index));
            }

            var shadowCommand = new GraphicsCommand { Id = Guid.Empty, Name = "Setup Shadow maps", Task = SetupShadowLights };
            graphicsDevice.CommandEncoder.PushCommand(ref shadowCommand);
            for (int i = 0; i < shadowPass.Count; i++)
            {
                // Same per-iteration copy; ApplyShadowLight reads shadowPass[index] only when the
                // delegate runs.
                int index = i;
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Shadow light :" + i, ctx => ApplyShadowLight(ctx, index));
            }

            var cleanUpCommand = new GraphicsCommand { Id = Guid.Empty, Name = "Clean Up", Task = CleanUp };
            graphicsDevice.CommandEncoder.PushCommand(ref cleanUpCommand);

            // Shadow passes stay alive until their draw delegates have run; they are disposed
            // when SetupLightsAndShadows rebuilds the list, or in Dispose.
        }

        /// <summary>
        /// When the list is reused, the caller clears it after this, as SetupLightsAndShadows does.
        /// </summary>
        private void DisposeShadowPasses()
        {
            for (int i = 0; i < shadowPass.Count; i++)
            {
                ShadowmapRenderPass pass = shadowPass[i];
                pass.Dispose();
            }
        }

        /// <summary>
        /// Undoes the light processor binding made in Prepare; ApplyShading does not queue it, so
        /// the caller must run it.
        /// </summary>
        public void DetachLights(Direct3D11GraphicsContext graphicsContext)
        {
            lightProcessor.Detach(graphicsContext);
        }

        /// <summary>
        /// The shadow passes are released here too, because ApplyShading leaves them alive for its
        /// queued delegates.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref frameBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref shadedTarget);

            SeldaVik.Core.Utilities.SafeDispose(ref lightProcessor);

            SeldaVik.Core.Utilities.SafeDispose(ref volumetricConstantBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref lightConstantBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref shadowSettingsBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref lightMapConstantBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref tileConstantBuffer);

            environmentRenderCommand.Dispose();
            blitUnlitCommand.Dispose();

            DisposeShadowPasses();
        }
    }
}
