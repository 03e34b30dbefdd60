/*
 * Runs FXAA antialiasing as one draw from the input into the output frame buffer. Each Apply fills
 * a small constant buffer with the inverse texture size and an alpha flag, binds an anisotropic
 * clamp sampler and the input at pixel slot 0, and selects the pipeline variant for the chosen
 * quality level.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class FxaaUnit : IScenePostProcessorUnit, IDisposable
    {
        /// <summary>
        /// Written to the constant buffer as-is; PreserveAlpha is an int, so the flag reaches the
        /// shader as 0 or 1.
        /// </summary>
        public struct Settings
        {
            public Vector2 invSize;
            public int PreserveAlpha;
        }

        /// <summary>
        /// Defaults keep the input alpha and use the Highest quality variant.
        /// </summary>
        public class Properties
        {
            public bool PreserveAlpha = true;
            public FxaaShaders.FxaaQuality Quality = FxaaShaders.FxaaQuality.Highest;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer constantBuffer;
        private FxaaShaders shaders;
        private ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return this.descriptor; }
        }

        public FxaaUnit.Properties EffectProperties { get; private set; }
        public string Name
        {
            get { return "Fxaa"; }
        }

        public FxaaUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<FxaaUnit.Settings>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new FxaaShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.Antialias;
            this.EffectProperties = new FxaaUnit.Properties();
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var context = processorContext.GraphicsContext;
            context.AttachNullLayout(PrimitiveTopology.TriangleList);
            context.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // A 1280x720 input gives invSize (0.00078125, about 0.00139), and PreserveAlpha true
            // becomes 1 while false becomes 0; a zero dimension gives infinity, since the division
            // is done in float.
            var settings = new FxaaUnit.Settings
            {
                invSize = new Vector2(1.0f / input.Size.Width, 1.0f / input.Size.Height),
                PreserveAlpha = (!this.EffectProperties.PreserveAlpha ? 0 : 1)
            };

            context.WriteConstantBuffer(this.constantBuffer, ref settings);
            context.ResourceBindings.AttachSampler(
                this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicClamp),
                0,
                ResourceBindingStageFlags.Pixel);

            context.PushFrameBuffer(outputFrameBuffer);

            context.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            // Quality picks one pipeline state from the shader collection, so a change takes
            // effect on the next Apply.
            context.SetPipelineState(this.shaders.GetPipelineState(this.EffectProperties.Quality));
            context.DrawPoints(3, 0);

            context.PopFrameBuffer();

            // Unbinds the input from pixel slot 0, so it is not left bound when the next unit
            // runs.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        /// <summary>
        /// Disposes the constant buffer and returns the shader collection to the factory that
        /// created it.
        /// </summary>
        public void Dispose()
        {
            this.constantBuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
