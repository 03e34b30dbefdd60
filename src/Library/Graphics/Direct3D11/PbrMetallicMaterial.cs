/*
 * Implements the textured PBR metallic pixel material for both forward and GBuffer rendering. The
 * Self operator writes the scalar parameters from the first element of each spread into a constant
 * buffer and keeps the texture and sampler spreads. GetMaterialOptions works out from those
 * textures which maps are active and records the result in the rendererOptions and mapOptions
 * fields. GetPixelShader reads those fields, turns off features the vertex source cannot supply,
 * and picks a deferred or forward shader. Because of this, Self must run before the other methods,
 * and GetMaterialOptions must run before GetPixelShader. Prepare binds the textures and sampler,
 * Clean unbinds them, and Dispose releases the buffer and both shader collections.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [global::SeldaVik.Runtime.Attributes.ServiceImporter()]
    [ComVisible(false)]
    public class PbrMetallicMaterial : IDirect3D11PixelMaterial
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds its own copy of the cbMaterial data and is bound to pixel slot 0, the slot it was
        /// created with.
        /// </summary>
        private DynamicConstantBufferWithData<cbMaterial> materialBuffer;
        
        private bool flipNormals;
        private bool flatNormals;
        
        /// <summary>
        /// Only element 0 of each texture spread is ever read; a null entry means that map is not
        /// used.
        /// </summary>
        private Spread<Texture2dReadView> diffuseTexture;
        private Spread<Texture2dReadView> roughnessTexture;
        private Spread<Texture2dReadView> metallicTexture;
        private Spread<Texture2dReadView> normalMapTexture;
        private Spread<Texture2dReadView> emissiveTexture;
        private Spread<SamplerState> textureSampler;
        
        private PbrShadersSelector shaders;
        private GBufferWriteShaders deferredShaders;
        
        /// <summary>
        /// Shared state: GetMaterialOptions fills this field, and GetPixelShader reads it and may
        /// lower it before it chooses a shader.
        /// </summary>
        private GeometryRendererOptions rendererOptions;
        private TextureMapOptions mapOptions;

        public PbrMetallicMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if ((graphicsDevice == null))
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<cbMaterial>(0, ResourceBindingStageFlags.Pixel);
            // The forward selector and the GBuffer shaders are two separate collections, and
            // Dispose releases both of them.
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>(SchaderCollectionStorage.Default);
            deferredShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GBufferWriteShaders>(SchaderCollectionStorage.Default);
        }
        
        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            // Every map check below reads element 0 of its texture spread.
            int index = 0;

            rendererOptions.DepthOnlyRendering = false;

            rendererOptions.NormalMappingEnabled = (normalMapTexture[0] != null);
            rendererOptions.FlipNormals = flipNormals;
            rendererOptions.TesselationEnabled = false;
            rendererOptions.ShadingModel = ShadingModel.PbrMetallic;
            rendererOptions.FlatNormalsEnabled = flatNormals;

            mapOptions.DiffuseEnabled = diffuseTexture[index] != null;
            mapOptions.EmissiveEnabled = emissiveTexture[index] != null;
            mapOptions.NormalMapEnabled = normalMapTexture[index] != null;
            mapOptions.RoughnessEnabled = roughnessTexture[index] != null;
            mapOptions.SpecularMetalEnabled = metallicTexture[index] != null;
            // Texturing is on when any of the five maps is present; for example, if only
            // roughnessTexture[0] is set, TexturingEnabled is true and texture coordinates become
            // required.
            rendererOptions.TexturingEnabled = (((mapOptions.DiffuseEnabled || mapOptions.EmissiveEnabled) 
                        || mapOptions.NormalMapEnabled) 
                        || mapOptions.RoughnessEnabled) 
                        || mapOptions.SpecularMetalEnabled;
           
            PixelMaterialOptions result = default(PixelMaterialOptions);

            result.FlatNormalsEnabled = flatNormals;
            result.PerformsClipping = false;
            result.ShadingModel = ShadingModel.PbrMetallic;
            // Normals and world position are always required for lighting. Tangent space is
            // requested only for normal mapping, and UVs only when some map is active.
            result.NormalVector = FeatureRequirement.Required;
            result.WorldPosition = FeatureRequirement.Required;
            result.TangentSpace = rendererOptions.NormalMappingEnabled ? FeatureRequirement.Required : FeatureRequirement.Disabled;
            result.TextureCoordinates = rendererOptions.TexturingEnabled ? FeatureRequirement.Required : FeatureRequirement.Disabled;
            // Vertex colour is optional; GetPixelShader later records whether the source actually
            // supplied it.
            result.VertexColor = FeatureRequirement.Optional;
            result.WritesCustomDepth = false;
            return result;
        }
        
        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            // When normal mapping was requested but the vertex source has no tangent space, it is
            // switched off so that the chosen shader does not read tangents.
            if ((rendererOptions.NormalMappingEnabled && !vertexSourceResult.TangentSpace))
            {
                this.rendererOptions.NormalMappingEnabled = false;
            }
            // Normal maps are also sampled through UVs, so losing texture coordinates switches off
            // normal mapping as well as texturing. Because these changes persist only in the
            // field, the next GetMaterialOptions call requests the features again.
            if ((rendererOptions.TexturingEnabled && !vertexSourceResult.TextureCoordinates))
            {
                this.rendererOptions.NormalMappingEnabled = false;
                this.rendererOptions.TexturingEnabled = false;
            }
            this.rendererOptions.SourceProvidesColor = vertexSourceResult.VertexColor;
            if ((renderPhase == RenderPhaseType.GBuffer))
            {
                return this.deferredShaders.GetPixelShader(rendererOptions, mapOptions);
            }
            // Depth-only phases get no pixel shader at all, so no textures are sampled.
            if (renderPhase.IsDepthOnly())
            {
                return null;
            }
            return this.shaders.GetPixelShader(rendererOptions, mapOptions);
        }
        
        public void Prepare(RenderLayerContext layerContext)
        {
            var defaultWhite = this.graphicsDevice.DefaultTextures.WhiteTexture;
            var graphicsContext = layerContext.GraphicsContext;
            // The constant data was already stored by Self; this step only binds it.
            this.materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);
            // The texture slots 0 to 4 (diffuse, metallic, roughness, normal map, emissive) must
            // match the shader's register order. A null entry is bound as null.
            graphicsContext.ResourceBindings.AttachTextureReadView(diffuseTexture[0], 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(metallicTexture[0], 1, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(roughnessTexture[0], 2, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(normalMapTexture[0], 3, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(emissiveTexture[0], 4, ResourceBindingStageFlags.Pixel);
            // Without a sampler from the user, the device's linear-wrap preset goes into sampler
            // slot 0.
            if ((textureSampler[0] == null))
            {
                graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
                return;
            }
            graphicsContext.ResourceBindings.AttachSampler(textureSampler[0], 0, ResourceBindingStageFlags.Pixel);
        }
        
        public void Clean(RenderLayerContext layerContext)
        {
            // Unbinds the five texture read views starting at slot 0 that Prepare attached, so
            // that later materials do not inherit them.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
        }
        
        /// <summary>
        /// Graph entry point: it takes element 0 of each scalar spread, writes the result into the
        /// buffer at once, stores the spreads for later calls, and returns this same instance.
        /// </summary>
        [global::SeldaVik.Runtime.Attributes.Operator(false)]
        [global::SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.pixelmaterials.pbrmetallic", "PbrMetallic", "Direct3D11", SubCategory="PixelMaterials", Author="daldetro", Help="")]
        public IDirect3D11PixelMaterial Self(bool flatNormals, bool flipNormals, Spread<Color4> emissiveColor, [Default(new float[] {1F, 1F, 1F, 1F})]Spread<Color4> diffuseColor, Spread<float> metalness, Spread<float> roughness, Spread<float> reflectionIntensity, Spread<float> ambientIntensity, Spread<float> aoFactor,
            Spread<Texture2dReadView> diffuseTexture, Spread<Texture2dReadView> roughnessTexture, Spread<Texture2dReadView> metallicTexture, Spread<Texture2dReadView> normalMapTexture, Spread<Texture2dReadView> emissiveTexture, 
            Spread<SamplerState> textureSampler)
        {
            this.flatNormals = flatNormals;
            this.flipNormals = flipNormals;

            cbMaterial cbMaterial = default(cbMaterial);

            cbMaterial.ambientIntensity = ambientIntensity[0];

            cbMaterial.ambientOcclusionFactor = aoFactor[0];

            cbMaterial.diffuseColor = diffuseColor[0].ToVector3();

            cbMaterial.emissiveColor = emissiveColor[0].ToVector3();

            cbMaterial.reflectionIntensity = reflectionIntensity[0];

            cbMaterial.roughness = roughness[0];

            // Metalness goes in the X component of specularColor; for metalness [0.8, 0.2] the
            // buffer gets (0.8, 0, 0), and 0.2 is ignored.
            cbMaterial.specularColor.X = metalness[0];

            this.materialBuffer.SetData(ref cbMaterial);

            this.diffuseTexture = diffuseTexture;
            this.roughnessTexture = roughnessTexture;
            this.metallicTexture = metallicTexture;
            this.normalMapTexture = normalMapTexture;
            this.emissiveTexture = emissiveTexture;
            // The spreads are kept by reference, and their element 0 is read again in
            // GetMaterialOptions and Prepare.
            this.textureSampler = textureSampler;
            return this;
        }
        
        public void Dispose()
        {
            // Setting the field to null keeps a repeated Dispose from disposing the buffer twice.
            if ((this.materialBuffer != null))
                {
                    this.materialBuffer.Dispose();
                    this.materialBuffer = null;
                }
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
        }
        
        /// <summary>
        /// Each Vector3 is paired with a float to fill one 16-byte constant register; the field
        /// order must match the shader's cbuffer layout.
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
    }
}
