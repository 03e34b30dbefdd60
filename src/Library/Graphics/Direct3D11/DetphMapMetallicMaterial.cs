/*
 * Implements a pixel material for depth-map rendering that shades with the PBR metallic model
 * using only scalar and colour parameters, with no textures. The graph operator DepthMap stores
 * the parameters on the instance. The renderer then asks GetMaterialOptions for the vertex inputs
 * needed and GetPixelShader for the shader. Prepare copies the stored parameters into a
 * pixel-stage constant buffer on every call, so changes made through DepthMap show up at the next
 * Prepare. Dispose frees the constant buffer and hands the shader collection back to the device
 * factory.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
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
    public class DetphMapMetallicMaterial : IDirect3D11PixelMaterial
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Sized for cbMaterial and filled anew in every Prepare, because DepthMap only stores
        /// values in fields.
        /// </summary>
        private DynamicConstantBuffer materialBuffer;
        private DepthMapShaders shaders;
        
        private bool flipNormals;
        private Color4 emissiveColor;
        private Color4 diffuseColor;
        private float metalness;
        private float roughness;
        private float reflectionInstensity;
        private float ambientInstensity;
        private float aoFactor;
        
        public DetphMapMetallicMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if ((graphicsDevice == null))
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
            // The factory gets a lambda that builds DepthMapShaders for this device; the
            // collection it returns must be given back through Release in Dispose.
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthMapShaders>(() => new DepthMapShaders(graphicsDevice), SchaderCollectionStorage.Default);
        }
        
        /// <summary>
        /// Graph entry point: it only copies the arguments into fields and returns this same
        /// instance, so the values reach the GPU at the next Prepare rather than here.
        /// </summary>
        [global::SeldaVik.Runtime.Attributes.Operator(false)]
        [global::SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.forward.depthmap.material", "DepthMap", "Direct3D11", SubCategory="PixelMaterials", Author="daldetro", Help="")]
        public IDirect3D11PixelMaterial DepthMap(bool flipNormals, Color4 emissiveColor, [Default(new float[] {1F, 1F, 1F, 1F})] Color4 diffuseColor, float metalness, float roughness, float reflectionIntensity, float ambientIntensity, float aoFactor)
        {
            this.flipNormals = flipNormals;
            this.emissiveColor = emissiveColor;
            this.diffuseColor = diffuseColor;
            this.metalness = metalness;
            this.roughness = roughness;
            this.reflectionInstensity = reflectionIntensity;
            this.ambientInstensity = ambientIntensity;
            this.aoFactor = aoFactor;
            return this;
        }

        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            // The second argument is true only in the GBuffer phase, so one shader collection
            // serves both deferred and forward passes; flipNormals selects the normal-flipping
            // variant.
            return this.shaders.GetPixelShader(ShadingModel.PbrMetallic, (renderPhase == RenderPhaseType.GBuffer), this.flipNormals, false);
        }
        
        public void Prepare(RenderLayerContext layerContext)
        {
            var graphicsContext = layerContext.GraphicsContext;
            // Slot 0 of the pixel stage holds both the material constants and a linear-wrap
            // sampler, and the shader expects them there.
            graphicsContext.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
            cbMaterial cbMaterial = default(cbMaterial);
            cbMaterial.ambientIntensity = this.ambientInstensity;
            cbMaterial.ambientOcclusionFactor = this.aoFactor;
            cbMaterial.diffuseColor = this.diffuseColor.ToVector3();
            cbMaterial.emissiveColor = this.emissiveColor.ToVector3();
            cbMaterial.reflectionIntensity = this.reflectionInstensity;
            cbMaterial.roughness = this.roughness;
            // The shader struct has no metalness field, so metalness goes in the X component of
            // specularColor and Y and Z stay zero; for example metalness 0.7 gives specularColor
            // (0.7, 0, 0).
            cbMaterial.specularColor.X = this.metalness;
            // The buffer is written after it is attached; the write must finish before the draw
            // that follows Prepare.
            graphicsContext.WriteConstantBuffer<cbMaterial>(this.materialBuffer, ref cbMaterial);
        }
        
        public void Clean(RenderLayerContext layerContext)
        {
        }
        
        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            // Texture coordinates are the only vertex data this material requires; normals,
            // tangents, world position, vertex colour and the IDs are all disabled.
            PixelMaterialOptions result = default(PixelMaterialOptions);
            result.FlatNormalsEnabled = false;
            result.MaterialId = FeatureRequirement.Disabled;
            result.NormalVector = FeatureRequirement.Disabled;
            result.ObjectId = FeatureRequirement.Disabled;
            // Reports that the shader clips pixels and writes its own depth, which fits a material
            // whose output is a depth map.
            result.PerformsClipping = true;
            result.ShadingModel = ShadingModel.PbrMetallic;
            result.TangentSpace = FeatureRequirement.Disabled;
            result.TextureCoordinates = FeatureRequirement.Required;
            result.VertexColor = FeatureRequirement.Disabled;
            result.WorldPosition = FeatureRequirement.Disabled;
            result.WritesCustomDepth = true;
            return result;
        }
        
        public void Dispose()
        {
            // Setting the field to null after disposing keeps a repeated Dispose from disposing
            // the same buffer twice.
            if ((this.materialBuffer != null))
                {
                    this.materialBuffer.Dispose();
                    this.materialBuffer = null;
                }
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
        
        /// <summary>
        /// Each Vector3 is followed by a float so that each pair fills one 16-byte HLSL constant
        /// register; the field order has to match the shader's cbuffer declaration.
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
