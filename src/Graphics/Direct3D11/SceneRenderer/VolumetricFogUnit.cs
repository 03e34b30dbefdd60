/*
 * Draws volumetric fog over the scene in a single full-screen pass. Apply uploads
 * EffectProperties.Settings as the constant buffer and binds the density-map sampler, or a
 * linear-wrap fallback. It then binds the input color, scene depth and the 3D density map in slots
 * 0 to 2 and draws with the shader variant chosen by StepCount.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class VolumetricFogUnit : IScenePostProcessorUnit, IDisposable
    {
        public Properties EffectProperties { get; private set; }

        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer cbuffer;

        private FogShaders shaders;

        private ScenePostProcessorUnitDescriptor descriptor;



        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get
            {
                return this.descriptor;
            }
        }

        public string Name
        {
            get
            {
                return "Fog";
            }
        }

        public VolumetricFogUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;


            // Sized for Settings, which Apply copies straight from EffectProperties.Settings.
            cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory
                 .CreateShaderCollection(() => new FogShaders(this.graphicsDevice), SchaderCollectionStorage.Default);


            descriptor = new ScenePostProcessorUnitDescriptor();
            descriptor.Kind = ScenePostProcessorKind.Fog;

            EffectProperties = new Properties();

        }

        /// <summary>
        /// Uploaded as raw bytes: a 64-byte matrix followed by three Vector3-plus-float pairs, each
        /// filling one 16-byte row, for 112 bytes in all; the order must match the shader.
        /// </summary>
        public struct Settings
        {
            public Matrix VolumeDensityTransform;
            public Vector3 FogColor;
            public float FogStart;
            public Vector3 SunColor;
            public float fogDensity;
            public Vector3 sunDirection;
            public float volumeFactor;
        };

        /// <summary>
        /// Settings is a struct field, so callers change it in place through
        /// EffectProperties.Settings; DensityMapSampler may be null to use the fallback sampler.
        /// </summary>
        public class Properties
        {
            public FogShaders.StepCount StepCount;

            public Settings Settings;

            public Texture3dReadView DensityMapTexture;
            public SamplerState DensityMapSampler;
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var g = processorContext.GraphicsContext;
            g.AttachNullLayout(PrimitiveTopology.TriangleList);

            g.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Pixel);
            // Passing the field by ref uploads the caller's current values without building a
            // local copy.
            g.WriteConstantBuffer(cbuffer, ref EffectProperties.Settings);

            // When no sampler is supplied, the device's linear-wrap preset is used instead.
            if (EffectProperties.DensityMapSampler != null)
                g.ResourceBindings.AttachSampler(EffectProperties.DensityMapSampler, 0, ResourceBindingStageFlags.Pixel);
            else
                g.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);


            g.PushFrameBuffer(outputFrameBuffer);

            g.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            g.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 1, ResourceBindingStageFlags.Pixel);
            g.ResourceBindings.AttachTextureReadView(EffectProperties.DensityMapTexture, 2, ResourceBindingStageFlags.Pixel);

            //---------------------------------
            // Volumetric_[N]
            //

            g.SetPipelineState(shaders.GetPipelineState_Volumetric(EffectProperties.StepCount));
            g.DrawPoints(3, 0);
            g.PopFrameBuffer();


            // Unbinds slots 0 to 2 once the draw has been issued.
            g.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            cbuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }
}
