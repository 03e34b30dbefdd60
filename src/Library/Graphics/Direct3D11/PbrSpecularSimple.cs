/*
 * Draws a list of geometries with the specular-glossiness PBR shading model as a render-layer
 * command. SolidColor stores the per-instance inputs in fields and returns a command bound to
 * Draw, which reads those fields when the layer runs. The constructor creates two dynamic constant
 * buffers and three shader collections, which Dispose releases. For each instance, Draw binds the
 * present texture views directly to pixel slots 0 to 4, derives shader options from which textures
 * are non-null, picks a forward or G-buffer pipeline by render phase, writes the material and
 * tiling constants and draws; the slots are detached after the loop.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [System.Runtime.InteropServices.ComVisible(false)]
    [ServiceImporter]
    public class PbrSpecularSimple : System.IDisposable
    {
        /// <summary>
        /// Used to create and release resources and to look up render states; this class never
        /// disposes it.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Pixel-stage constant buffer at slot 0, rewritten with a cbMaterial for each drawn
        /// instance.
        /// </summary>
        private DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Vertex-stage constant buffer at slot 1 with the instance's texture tiling.
        /// </summary>
        private DynamicConstantBuffer texTilingBuffer;
        /// <summary>
        /// Forward-phase pipelines; deferredShaders covers the other phases, and vertexFetch is
        /// passed to both.
        /// </summary>
        private PbrShadersSelector shaders;
        private GBufferWriteShaders deferredShaders;
        private GeometryVertexFetchShaders vertexFetch;
        /// <summary>
        /// This and the following fields hold the last SolidColor inputs; a null geometry spread
        /// makes Draw draw nothing.
        /// </summary>
        private Spread<Geometry> geometry;
        private Spread<Matrix> transforms;
        private bool flatNormals;
        private bool disableFaceCulling;
        private bool flipNormals;
        private IDirect3D11Tesselator tesselator;
        private Spread<Color4> emissiveColor;
        [Default(1.0f, 1.0f, 1.0f, 1.0f)] private Spread<Color4> diffuseColor;
        private Spread<Color4> specularColor;
        private Spread<float> roughness;
        private Spread<float> reflectionInstensity;
        private Spread<float> ambientInstensity;
        private Spread<float> aoFactor;
        [Default(1.0f, 1.0f)] private Spread<Vector2> textureTiling;
        private Spread<Texture2dReadView> diffuseTexture;
        private Spread<Texture2dReadView> roughnessTexture;
        private Spread<Texture2dReadView> specularTexture;
        private Spread<Texture2dReadView> normalMapTexture;
        private Spread<Texture2dReadView> emissiveTexture;

        public PbrSpecularSimple(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Thrown before any resource is created, so a failed construction leaves nothing to
            // release.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>(SchaderCollectionStorage.Default);
            vertexFetch = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
            deferredShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GBufferWriteShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Stores the inputs and returns a named command; drawing waits until the render layer
        /// invokes Draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.forward.pbrspecularsimple", "PbrSpecular", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        public RenderLayerItem SolidColor(Spread<Geometry> geometry, Spread<Matrix> transforms, IDirect3D11Tesselator tesselator,
                                          bool flatNormals, bool disableFaceCulling, bool flipNormals,
                                          Spread<Color4> emissiveColor, Spread<Color4> diffuseColor, Spread<Color4> specularColor,
                                          Spread<float> roughness, Spread<float> reflectionIntensity, Spread<float> ambientIntensity,
                                          Spread<float> aoFactor, Spread<Vector2> textureTiling, Spread<Texture2dReadView> diffuseTexture,
                                          Spread<Texture2dReadView> roughnessTexture, Spread<Texture2dReadView> specularTexture, 
                                          Spread<Texture2dReadView> normalMapTexture,
                                          Spread<Texture2dReadView> emissiveTexture)

        {
            this.geometry = geometry;
            this.transforms = transforms;
            this.tesselator = tesselator;
            this.flatNormals = flatNormals;
            this.disableFaceCulling = disableFaceCulling;
            this.flipNormals = flipNormals;
            this.emissiveColor = emissiveColor;
            this.diffuseColor = diffuseColor;
            this.specularColor = specularColor;
            this.roughness = roughness;
            reflectionInstensity = reflectionIntensity;
            ambientInstensity = ambientIntensity;
            this.aoFactor = aoFactor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;
            this.roughnessTexture = roughnessTexture;
            this.specularTexture = specularTexture;
            this.normalMapTexture = normalMapTexture;
            this.emissiveTexture = emissiveTexture;

            return RenderLayerItem.Command("Pbr Specular", Draw);
        }


        private void Draw(RenderLayerContext layerContext)
        {
            // Instance count is the largest count among geometry, transforms and the six material
            // spreads; aoFactor, textureTiling and the texture spreads do not raise it.
            int instances = SpreadUtilities.SpreadMax(geometry, transforms, emissiveColor, diffuseColor, specularColor, roughness, reflectionInstensity,
                                               ambientInstensity);
            var context = layerContext.GraphicsContext;
            var whiteTexture = graphicsDevice.DefaultTextures.WhiteTexture;
            // The buffers and sampler are attached even when geometry is null.
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0,
                                                   ResourceBindingStageFlags.Pixel);


            if (geometry != null)
            {
                if (tesselator != null && tesselator.Enabled) tesselator.Setup(layerContext.GraphicsContext);

                // Set directly on the DeviceContext, so GraphicsContext must be one; RestoreState
                // after the loop undoes it.
                if (disableFaceCulling)
                {
                    var noCullRastState = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
                    ((DeviceContext)layerContext.GraphicsContext).Rasterizer.State = noCullRastState;
                }

                for (int i = 0; i < instances; i++)
                {
                    var geometryRendererOptions = new GeometryRendererOptions();
                    // Unlike the metallic variant, a present normal map alone turns normal mapping
                    // on.
                    geometryRendererOptions.NormalMappingEnabled = normalMapTexture[i] != null;
                    geometryRendererOptions.FlipNormals = flipNormals;
                    geometryRendererOptions.FlatNormalsEnabled = flatNormals;
                    geometryRendererOptions.TesselationEnabled = tesselator != null && tesselator.Enabled;
                    geometryRendererOptions.ShadingModel = ShadingModel.PbrSpecular;

                    // Views are bound by slot: diffuse 0, specular 1, roughness 2, normal map 3,
                    // emissive 4. Null views are not bound.
                    if (diffuseTexture[i] != null)
                        context.ResourceBindings.AttachTextureReadView(diffuseTexture[i], 0, ResourceBindingStageFlags.Pixel);
                    if (specularTexture[i] != null)
                        context.ResourceBindings.AttachTextureReadView(specularTexture[i], 1, ResourceBindingStageFlags.Pixel);
                    if (roughnessTexture[i] != null)
                        context.ResourceBindings.AttachTextureReadView(roughnessTexture[i], 2, ResourceBindingStageFlags.Pixel);
                    if (normalMapTexture[i] != null)
                        context.ResourceBindings.AttachTextureReadView(normalMapTexture[i], 3, ResourceBindingStageFlags.Pixel);
                    if (emissiveTexture[i] != null)
                        context.ResourceBindings.AttachTextureReadView(emissiveTexture[i], 4, ResourceBindingStageFlags.Pixel);
                    if (normalMapTexture[i] != null)
                        context.ResourceBindings.AttachTextureReadView(normalMapTexture[i], 3, ResourceBindingStageFlags.Pixel);


                    TextureMapOptions textureOptions;
                    // Each texture option is on exactly when its view for this instance is
                    // non-null.
                    textureOptions.DiffuseEnabled = diffuseTexture[i] != null;
                    textureOptions.EmissiveEnabled = emissiveTexture[i] != null;
                    textureOptions.NormalMapEnabled = normalMapTexture[i] != null;
                    textureOptions.RoughnessEnabled = roughnessTexture[i] != null;
                    textureOptions.SpecularMetalEnabled = specularTexture[i] != null;
                    geometryRendererOptions.TexturingEnabled = textureOptions.DiffuseEnabled || textureOptions.EmissiveEnabled || textureOptions.NormalMapEnabled || textureOptions.RoughnessEnabled || textureOptions.SpecularMetalEnabled;

                    // Taken after TexturingEnabled is set, so the layout matches the vertex fetch
                    // shader of the pipeline below.
                    var geometryBindingContext = vertexFetch.GetBindingContext(geometryRendererOptions);

                    PipelineState pipelineState;
                    // Forward uses the PBR shaders; all other phases, including depth prepass and
                    // shadow map, use the G-buffer write pipeline.
                    if (layerContext.RenderPhase == RenderPhaseType.Forward)
                        pipelineState = shaders.GetPipeline(vertexFetch, geometryRendererOptions, textureOptions);
                    else
                        pipelineState = deferredShaders.GetPipeline(vertexFetch, geometryRendererOptions,
                                                                    textureOptions);


                    if (tesselator != null && tesselator.Enabled)
                    {
                        pipelineState = pipelineState.WithTesselation(tesselator.HullShader, tesselator.DomainShader);
                    }

                    context.SetPipelineState(pipelineState);

                    // Follows SetPipelineState, so the pipeline's pixel shader is not left bound
                    // for depth-prepass and shadow-map phases.
                    if (layerContext.RenderPhase == RenderPhaseType.DepthPrepass ||
                        layerContext.RenderPhase == RenderPhaseType.ShadowMap)
                    {
                        context.DisablePixelShader();
                    }

                    // Called for every instance whenever a tesselator is given, enabled or not,
                    // with the instance index.
                    if (tesselator != null)
                    {
                        tesselator.Apply(layerContext.GraphicsContext, i);
                    }


                    cbMaterial cbMaterial = new cbMaterial();
                    // If the geometry cannot be attached, this instance gets no constants and no
                    // draw.
                    if (context.TryAttachGeometry(geometry[i], geometryBindingContext))
                    {
                        if (tesselator != null && tesselator.Enabled)
                        {
                            // Set after attaching the geometry, so the tesselator's topology is
                            // the one the draw uses.
                            context.SetPrimitiveTopology(tesselator.Topology);
                        }
                        cbMaterial.ambientIntensity = ambientInstensity[i];
                        cbMaterial.ambientOcclusionFactor = aoFactor[i];
                        cbMaterial.diffuseColor = diffuseColor[i].ToVector3();
                        cbMaterial.emissiveColor = emissiveColor[i].ToVector3();
                        cbMaterial.reflectionIntensity = reflectionInstensity[i];
                        cbMaterial.roughness = roughness[i];
                        // Specular color fills the full Vector3 here, whereas the metallic variant
                        // uses only X.
                        cbMaterial.specularColor = specularColor[i].ToVector3();
                        context.WriteConstantBuffer(materialBuffer, ref cbMaterial);
                        context.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);
                        layerContext.SetWorldMatrix(context, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(context);
                    }
                }


                // Called for any non-null tesselator, while Setup before the loop ran only for an
                // enabled one.
                if (tesselator != null) tesselator.Clean(layerContext.GraphicsContext);

                if (disableFaceCulling)
                {
                    context.RestoreState();
                }
                // Unbinds the five pixel slots starting at 0 that the loop may have filled.
                context.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases both buffers and the three shader collections; the device is not disposed.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetch);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Matches the shader's material buffer layout: each Vector3 plus float fills one 16-byte
        /// register, and ambientIntensity begins a fourth, so field order must not change.
        /// </summary>
        private struct cbMaterial
        {
            public Vector3 emissiveColor;
            public float roughness;

            public Vector3 diffuseColor;
            public float ambientOcclusionFactor;

            public Vector3 specularColor;
            public float reflectionIntensity;

            public float ambientIntensity;
        }

        #endregion
    }
}
