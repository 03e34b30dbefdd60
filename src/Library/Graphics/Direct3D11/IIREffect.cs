namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// The IIR effect.
    /// </summary>
    [ComVisible(false)]
    public class IIREffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Constant buffer.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Fixed-pass Frame holder.
        /// </summary>
        private SinglePassEffectHolder effectHolder;

        /// <summary>
        /// Blit shaders.
        /// </summary>
        private BlitShaders blitShaders;

        /// <summary>
        /// The pipline state.
        /// </summary>
        private PipelineState pipelineState;

        /// <summary>
        /// The render state.
        /// </summary>
        private RenderState renderState;

        /// <summary>
        /// The resource binding table.
        /// </summary>
        private ResourceBindingTable resourceTable;

        /// <summary>
        /// Effect settings.
        /// </summary>
        private SharpDX.Color4 settings;

        /// <summary>
        /// Gets the output.
        /// </summary>
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView ReadView
        {
            // Valid only after Prepare and Apply have run at least once.
            get
            {
                return this.effectHolder.ReadView;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IIREffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public IIREffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since every later resource is created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // The buffer is sized for one Color4, which Prepare fills with the multiply colour.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.effectHolder = new SinglePassEffectHolder(this.graphicsDevice);
            this.blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>(() => new BlitShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            // Uses the colour-multiply blit, so the input is drawn scaled by the settings colour.
            this.pipelineState = this.blitShaders.Blit_Color_Multiply();

            // The Default2d render state is passed to the holder in Prepare; the blend it applies
            // is what mixes the input with what the target already holds.
            this.renderState = this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Default2d);

            // Point clamp sampling copies texels one to one, since output and input have the same
            // size.
            this.resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(this.constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        /// <summary>
        /// Prepares the effect.
        /// </summary>
        /// <param name="input">Input texture.</param>
        /// <param name="amount">IIR mix amount.</param>
        public void Prepare(Texture2dReadView input, float amount)
        {
            // RGB stays at 1 so colour is unchanged; only alpha carries the mix amount, e.g. 0.25
            // weights the new frame by a quarter under the render state's blending.
            this.settings = new Color4(1.0f, 1.0f, 1.0f, amount);

            // Unlike the other single-pass effects this one passes a render state instead of null.
            this.effectHolder.SetProperties(input.Size, this.renderState);

            // Binds the input to set 0, slot 0; a null input throws here.
            this.resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }

        /// <summary>
        /// Applies this effect.
        /// </summary>
        /// <param name="graphicsContext">Graphics context.</param>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetPipelineState(this.pipelineState);

            graphicsContext.WriteConstantBuffer<Color4>(this.constantBuffer, ref this.settings);
            graphicsContext.ResourceBindings.AttachTable(ref this.resourceTable);

            this.effectHolder.Apply(graphicsContext);

            graphicsContext.ResourceBindings.DetachTable(ref this.resourceTable);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            this.constantBuffer.Dispose();
            this.effectHolder.Dispose();
            this.resourceTable.Dispose();

            this.graphicsDevice.ShaderCollectionFactory.Release(this.blitShaders);
        }
    }
}
