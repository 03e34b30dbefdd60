/*
 * Draws a list of geometries with the metallic-roughness PBR shading model as a render-layer
 * command. SolidColor stores every per-instance input in fields and returns a command bound to
 * Draw. When the layer runs, Draw reads whatever the most recent SolidColor call stored. The
 * constructor creates two dynamic constant buffers, three shader collections and a five-slot
 * texture binding table; Draw refills these for each instance and Dispose releases them. For each
 * instance, Draw derives shader options from which textures are present, picks a forward or
 * G-buffer pipeline by render phase, writes the material and tiling constants, then draws.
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
    public class PbrMetallicSimple : System.IDisposable
    {
        /// <summary>
        /// Used to create and release resources and to look up render states; it is not disposed by
        /// this class.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Pixel-stage constant buffer at slot 0; Draw rewrites it with a cbMaterial before drawing
        /// each instance.
        /// </summary>
        private DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Vertex-stage constant buffer at slot 1 holding the texture tiling of the instance being
        /// drawn.
        /// </summary>
        private DynamicConstantBuffer texTilingBuffer;
        /// <summary>
        /// Pipelines for the forward render phase; deferredShaders serves every other phase, and
        /// vertexFetch is passed to both when a pipeline is built.
        /// </summary>
        private PbrShadersSelector shaders;
        private GeometryVertexFetchShaders vertexFetch;
        private GBufferWriteShaders deferredShaders;
        /// <summary>
        /// This and the following fields hold the last inputs given to SolidColor; a null geometry
        /// spread makes Draw skip all drawing.
        /// </summary>
        private Spread<Geometry> geometry;
        private Spread<Matrix> transforms;
        private bool flatNormals;
        private bool disableFaceCulling;
        private bool flipNormals;
        private bool enableNormalMap;
        private IDirect3D11Tesselator tesselator;
        private Spread<Color4> emissiveColor;
        private Spread<Color4> diffuseColor;
        private Spread<float> metalness;
        private Spread<float> roughness;
        private Spread<float> reflectionInstensity;
        private Spread<float> ambientInstensity;
        private Spread<float> aoFactor;
        private Spread<Vector2> textureTiling;
        private Spread<Texture2dReadView> diffuseTexture;
        private Spread<Texture2dReadView> roughnessTexture;
        private Spread<Texture2dReadView> metallicTexture;
        private Spread<Texture2dReadView> normalMapTexture;
        private Spread<Texture2dReadView> emissiveTexture;
        /// <summary>
        /// Five pixel-stage slots receive the diffuse, metallic, roughness, normal map and emissive
        /// views, in that order.
        /// </summary>
        private ResourceBindingTable texturesTable;


        public PbrMetallicSimple(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Throws before anything is created, so a failed construction holds no GPU resources.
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

            var resourceBindingTableBuilder = new ResourceBindingTableBuilder();
            // Registers five pixel-stage shader-resource slots for table entry 0, which Draw fills
            // as slots 0 to 4.
            resourceBindingTableBuilder.AddShaderResourcesEntry(0, 5, ResourceBindingStageFlags.Pixel);
            texturesTable = resourceBindingTableBuilder.Build();
        }

        /// <summary>
        /// Only copies the inputs into fields and returns a named command; no GPU work happens
        /// until the render layer invokes Draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.forward.pbrmetallicsimple", "PbrMetallic", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator]
        public RenderLayerItem SolidColor(Spread<Geometry> geometry, Spread<Matrix> transforms, IDirect3D11Tesselator tesselator,
                                          bool flatNormals, bool disableFaceCulling, bool flipNormals, bool enableNormalMapping, 
                                          Spread<Color4> emissiveColor, [Default(1f, 1f, 1f, 1f)]  Spread<Color4> diffuseColor, 
                                          Spread<float> metalness, Spread<float> roughness, Spread<float> reflectionIntensity, Spread<float> ambientIntensity,
                                          Spread<float> aoFactor, [Default(1f, 1f)]  Spread<Vector2> textureTiling, Spread<Texture2dReadView> diffuseTexture,
                                          Spread<Texture2dReadView> roughnessTexture, Spread<Texture2dReadView> metallicTexture, 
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
            this.metalness = metalness;
            this.roughness = roughness;
            reflectionInstensity = reflectionIntensity;
            ambientInstensity = ambientIntensity;
            this.aoFactor = aoFactor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;
            this.roughnessTexture = roughnessTexture;
            this.metallicTexture = metallicTexture;
            this.normalMapTexture = normalMapTexture;
            this.emissiveTexture = emissiveTexture;
            // Draw enables normal mapping only when this flag is set and the instance also has a
            // normal map.
            this.enableNormalMap = enableNormalMapping;
            return RenderLayerItem.Command("Pbr Metallic Simple", Draw);
        }

        /// <summary>
        /// Turns a missing view into IntPtr.Zero, which Draw treats as texture absent both in the
        /// shader options and in the table slot it writes.
        /// </summary>
        private IntPtr GetNativeViewPointer(ref Texture2dReadView readView)
        {
            if (readView == null)
                return IntPtr.Zero;
            else
                return readView.View.NativePointer;
        }


        private void Draw(RenderLayerContext layerContext)
        {
            // The largest count among geometry, transforms and the six material spreads; aoFactor,
            // textureTiling and the texture spreads do not raise it. For example, 3 geometries and
            // 5 roughness values give 5 iterations.
            int instances = SpreadUtilities.SpreadMax(geometry, transforms, emissiveColor, diffuseColor, metalness, roughness, reflectionInstensity,
                                               ambientInstensity);
            var whiteTexture = graphicsDevice.DefaultTextures.WhiteTexture;
            var context = layerContext.GraphicsContext;
            // The buffers and sampler are attached even when geometry is null and nothing is
            // drawn.
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0,
                                                   ResourceBindingStageFlags.Pixel);


            if (geometry != null)
            {
                // Set up once before the loop and matched by Clean after it, both only when the
                // tesselator is enabled.
                if (tesselator != null && tesselator.Enabled) tesselator.Setup(layerContext.GraphicsContext);

                if (disableFaceCulling)
                {
                    // Written straight onto the DeviceContext, so GraphicsContext must be one;
                    // RestoreState after the loop undoes this.
                    var noCullRastState = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
                    ((DeviceContext)layerContext.GraphicsContext).Rasterizer.State = noCullRastState;
                }

                for (int i = 0; i < instances; i++)
                {
                    var geometryRendererOptions = new GeometryRendererOptions();
                    // All five texture spreads are read at index i, and a null view gives
                    // IntPtr.Zero.
                    IntPtr diffuseTextureVPtr = GetNativeViewPointer(ref diffuseTexture.GetSliceRef(i));
                    IntPtr metallicTextureVPtr = GetNativeViewPointer(ref metallicTexture.GetSliceRef(i));
                    IntPtr roughnessTextureVPtr = GetNativeViewPointer(ref roughnessTexture.GetSliceRef(i));
                    IntPtr emissiveTextureVPtr = GetNativeViewPointer(ref emissiveTexture.GetSliceRef(i));
                    IntPtr normalMapTextureVPtr = GetNativeViewPointer(ref normalMapTexture.GetSliceRef(i));
                    TextureMapOptions textureOptions;
                    textureOptions.DiffuseEnabled = diffuseTextureVPtr != IntPtr.Zero;
                    textureOptions.EmissiveEnabled = emissiveTextureVPtr != IntPtr.Zero;
                    // With a normal map present but enableNormalMapping false, the option stays
                    // off, although the map's pointer is still written to slot 3.
                    textureOptions.NormalMapEnabled = normalMapTextureVPtr != IntPtr.Zero && enableNormalMap;
                    textureOptions.RoughnessEnabled = roughnessTextureVPtr != IntPtr.Zero;
                    textureOptions.SpecularMetalEnabled = metallicTextureVPtr != IntPtr.Zero;

                    geometryRendererOptions.NormalMappingEnabled = normalMapTextureVPtr != IntPtr.Zero && enableNormalMap;
                    geometryRendererOptions.FlipNormals = flipNormals;
                    geometryRendererOptions.ShadingModel = ShadingModel.PbrMetallic;
                    geometryRendererOptions.FlatNormalsEnabled = flatNormals;
                    geometryRendererOptions.ObjectIdEnabled = false;
                    geometryRendererOptions.TesselationEnabled = tesselator != null && tesselator.Enabled;
                    // Texturing is on when any single texture option is on, for example when only
                    // an emissive map is present.
                    geometryRendererOptions.TexturingEnabled = textureOptions.DiffuseEnabled || textureOptions.EmissiveEnabled || textureOptions.NormalMapEnabled || textureOptions.RoughnessEnabled || textureOptions.SpecularMetalEnabled;


                    // Zero pointers are written as well, so each slot reflects this instance only
                    // and does not keep the previous instance's view.
                    texturesTable.SetShaderResource(0, 0, diffuseTextureVPtr);
                    texturesTable.SetShaderResource(0, 1, metallicTextureVPtr);
                    texturesTable.SetShaderResource(0, 2, roughnessTextureVPtr);
                    texturesTable.SetShaderResource(0, 3, normalMapTextureVPtr);
                    texturesTable.SetShaderResource(0, 4, emissiveTextureVPtr);

                    // The table is attached again for every instance, after its slots have been
                    // filled.
                    context.ResourceBindings.AttachTable(ref texturesTable);

                    // Built from the same options as the pipeline, so the geometry input layout
                    // matches the pipeline's vertex fetch.
                    var geometryBindingContext = vertexFetch.GetBindingContext(geometryRendererOptions);

                    PipelineState pipelineState;
                    // The forward phase uses the PBR shaders; any other phase, including depth
                    // prepass and shadow map, uses the G-buffer write pipeline.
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

                    // Placed after SetPipelineState, so the pipeline's pixel shader is not left
                    // bound in depth-prepass and shadow-map phases.
                    if (layerContext.RenderPhase == RenderPhaseType.DepthPrepass ||
                        layerContext.RenderPhase == RenderPhaseType.ShadowMap)
                    {
                        context.DisablePixelShader();
                    }

                    // Runs for each instance whenever a tesselator is given, even a disabled one,
                    // and receives the instance index.
                    if (tesselator != null)
                    {
                        tesselator.Apply(layerContext.GraphicsContext, i);
                    }


                    cbMaterial cbMaterial = new cbMaterial();
                    // An instance whose geometry fails to attach is skipped entirely: no constants
                    // are written and no draw is issued.
                    if (context.TryAttachGeometry(geometry[i], geometryBindingContext))
                    {
                        if (tesselator != null && tesselator.Enabled)
                        {
                            // Set after the geometry is attached, so the tesselator's topology is
                            // the one in effect for the draw.
                            context.SetPrimitiveTopology(tesselator.Topology);
                        }
                        cbMaterial.ambientIntensity = ambientInstensity[i];
                        cbMaterial.ambientOcclusionFactor = aoFactor[i];
                        cbMaterial.diffuseColor = diffuseColor[i].ToVector3();
                        cbMaterial.emissiveColor = emissiveColor[i].ToVector3();
                        cbMaterial.reflectionIntensity = reflectionInstensity[i];
                        cbMaterial.roughness = roughness[i];
                        // Metalness is carried in the X component of specularColor; Y and Z stay
                        // zero from new cbMaterial().
                        cbMaterial.specularColor.X = metalness[i];
                        context.WriteConstantBuffer(materialBuffer, ref cbMaterial);
                        context.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);
                        layerContext.SetWorldMatrix(context, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(context);
                    }
                }


                // Clean is called only for an enabled tesselator, matching Setup before the loop.
                if (tesselator != null && tesselator.Enabled) tesselator.Clean(layerContext.GraphicsContext);

                if (disableFaceCulling)
                {
                    context.RestoreState();
                }

                // Detached only inside the geometry check, matching the attaches made in the loop.
                context.ResourceBindings.DetachTable(ref texturesTable);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases both buffers, the three shader collections and the table; the graphics device
        /// itself is left undisposed.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetch);
            texturesTable.Dispose();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Mirrors the shader's material constant buffer. Each Vector3 paired with a float fills
        /// one 16-byte register, and ambientIntensity starts a fourth, so reordering the fields
        /// changes what the shader reads.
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
