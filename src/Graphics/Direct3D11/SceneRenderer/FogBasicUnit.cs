/*
 * Draws fog over the input image in one pass, reading scene depth and an optional density map.
 * Each Apply uploads the Settings struct from EffectProperties to the pixel-stage constant buffer,
 * binds the caller's sampler and three textures, and picks a shader variant from the sun flag, the
 * plane flag and whether a density map is set. The constructor creates the constant buffer sized
 * for Settings and the fog shader collection, and Dispose frees both.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class FogBasicUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Uploaded as-is into the constant buffer, so field order and types have to match the fog
        /// shader's constant buffer; adding or reordering fields changes the layout the shader
        /// reads.
        /// </summary>
        public struct Settings
        {
            public Color4 FogColor;
            public Vector4 FogPlane;
            public Color4 SunColor;
            public Vector3 sunDirection;
            public float sunStrength;
            public float FogStart;
            public float FogDensity;
            public float FogPlaneToDistanceFactor;
            public float FogPlaneRange;
            public float sunPower;
        }

        /// <summary>
        /// Both flags start false, and the texture and sampler start null until the caller sets
        /// them.
        /// </summary>
        public class Properties
        {
            public bool EnablePlane;
            public bool EnabledSun;

            public FogBasicUnit.Settings OtherSettings;
            public Texture2dReadView DensityMapTexture;
            public SamplerState DensityMapSampler;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private FogShaders shaders;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return this.descriptor; }
        }

        public FogBasicUnit.Properties EffectProperties { get; private set; }

        public string Name
        {
            get { return "Fog Basic"; }
        }

        public FogBasicUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<FogBasicUnit.Settings>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new FogShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.Fog;
            this.EffectProperties = new FogBasicUnit.Properties();
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var graphicsContext = processorContext.GraphicsContext;

            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);
            // OtherSettings is passed by ref straight from the Properties object, so values set
            // there are used on the next Apply.
            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.EffectProperties.OtherSettings);
            graphicsContext.ResourceBindings.AttachSampler(this.EffectProperties.DensityMapSampler, 0, ResourceBindingStageFlags.Pixel);

            graphicsContext.PushFrameBuffer(outputFrameBuffer);

            // Slot 0 holds the scene color, slot 1 the scene depth and slot 2 the density map.
            graphicsContext.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 1, ResourceBindingStageFlags.Pixel);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.EffectProperties.DensityMapTexture, 2, ResourceBindingStageFlags.Pixel);

            // The variant key is three booleans; e.g. sun on, plane off and no density map selects
            // (true, false, false).
            graphicsContext.SetPipelineState(this.shaders.GetPipelineState(this.EffectProperties.EnabledSun, this.EffectProperties.EnablePlane, this.EffectProperties.DensityMapTexture != null));
            graphicsContext.DrawPoints(3, 0);

            graphicsContext.PopFrameBuffer();
            // Clears the pixel read-view slots starting at 0, so these textures are not left bound
            // when the next unit runs.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            this.constantBuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
