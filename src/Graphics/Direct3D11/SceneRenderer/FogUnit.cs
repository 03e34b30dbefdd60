/*
 * Holds the GPU resources and settings layouts for range fog and volumetric fog. The constructor
 * creates one constant buffer sized for each settings struct plus the fog shader collection, and
 * Dispose frees all three. Properties carries flags for plane, sun, range and volume fog together
 * with the scene fog settings, a volume transform, a density factor and density map inputs. The
 * descriptor reports the same Fog kind as FogBasicUnit.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class FogUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Same fields in the same order as FogBasicUnit.Settings; its size sets the size of
        /// rangeConstantBuffer.
        /// </summary>
        public struct RangeSettings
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
        /// Begins with a 4x4 matrix, so its layout differs from RangeSettings and it gets its own
        /// constant buffer.
        /// </summary>
        public struct VolumetricSettings
        {
            public Matrix FogVolumeTransform;
            public Color4 FogColor;
            public Color4 SunColor;
            public Vector3 sunDirection;
            public float sunStrength;
            public float FogStart;
            public float FogDensity;
            public float FogVolumeDensityFactor;
            public float sunPower;
        }

        /// <summary>
        /// All fields are public and start as false, null or zero until the caller sets them.
        /// </summary>
        public class Properties
        {
            public bool EnablePlane;
            public bool EnabledSun;
            public bool EnableRangeFog;
            public bool EnabledVolumeFog;

            public SceneFogSettings RangeFogSettings;
            public SceneFogSettings VolumetricFogSettings;
            public Matrix VolumetricFogTransform;
            public float VolumeDensityFactor;
            public Texture2dReadView DensityMapTexture;
            public SamplerState DensityMapSampler;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer rangeConstantBuffer;
        private DynamicConstantBuffer volumetricConstantBuffer;
        private FogShaders shaders;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return this.descriptor; }
        }

        public string Name
        {
            get { return "Fog"; }
        }

        public FogUnit.Properties EffectProperties { get; private set; }

        /// <summary>
        /// Throws ArgumentNullException for a null device before any resource is created.
        /// </summary>
        public FogUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.rangeConstantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<FogUnit.RangeSettings>();
            this.volumetricConstantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<FogUnit.VolumetricSettings>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new FogShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.Fog;
            this.EffectProperties = new FogUnit.Properties();
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
        }

        /// <summary>
        /// Frees both constant buffers and returns the fog shader collection to the factory.
        /// </summary>
        public void Dispose()
        {
            this.rangeConstantBuffer.Dispose();
            this.volumetricConstantBuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
