namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// Threshold effect.
    /// </summary>
    [ComVisible(false)]
    public class ThresholdEffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Multipass shader collection.
        /// </summary>
        private ThresholdShaders shaders;

        /// <summary>
        /// Constant buffer.
        /// </summary>
        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Fixed-pass Frame holder.
        /// </summary>
        private SinglePassEffectHolder effectHolder;

        /// <summary>
        /// The resource binding table.
        /// </summary>
        private ResourceBindingTable resourceTable;

        /// <summary>
        /// Constant buffer struct.
        /// </summary>
        private struct cbuffer
        {
            /// <summary>
            /// The reference value.
            /// </summary>
            public Vector4 referenceValue;

            /// <summary>
            /// The pass color.
            /// </summary>
            public Vector4 passValue;

            /// <summary>
            /// The fail color.
            /// </summary>
            public Vector4 failValue;
        }

        /// <summary>
        /// Constant buffer data.
        /// </summary>
        private cbuffer data;

        /// <summary>
        /// Pipeline state.
        /// </summary>
        private PipelineState pipelineState;

        /// <summary>
        /// Gets the output.
        /// </summary>
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView ReadView
        {
            // Valid only after Prepare and Apply have run.
            get
            {
                return this.effectHolder.ReadView;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThresholdEffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics Device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public ThresholdEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since every later resource is created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // Three Vector4 fields give a 48-byte buffer, a multiple of the 16-byte constant
            // register size.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ThresholdShaders>(() => new ThresholdShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // Point clamp sampling tests exact texel values, so no filtered values reach the
            // comparison.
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
        /// <param name="referenceChannel">The reference channel.</param>
        /// <param name="mode">The threshold mode.</param>
        /// <param name="referenceValue">The reference value.</param>
        /// <param name="passColor">The pass color.</param>
        /// <param name="failColor">The fail color.</param>
        public void Prepare(Texture2dReadView input, ThresholdShaders.ReferenceChannel referenceChannel, ThresholdShaders.ThresholdMode mode, float referenceValue, Color4 passColor, Color4 failColor)
        {
            // The scalar reference is copied into all four lanes, e.g. 0.5 becomes (0.5, 0.5, 0.5,
            // 0.5), so the shader can compare against any channel.
            this.data = new cbuffer()
            {
                failValue = (Vector4)failColor,
                passValue = (Vector4)passColor,
                referenceValue = new Vector4(referenceValue)
            };

            // The output takes the input's size; a null input throws here.
            this.effectHolder.SetProperties(input.Size, null);

            this.resourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            // Channel and mode choose a pipeline state rather than constant buffer values, so
            // changing either swaps shaders.
            this.pipelineState = this.shaders.GetPipelineState(referenceChannel, mode);
        }

        /// <summary>
        /// Applies this effect.
        /// </summary>
        /// <param name="graphicsContext">Graphics context.</param>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // Uses the state chosen in Prepare, so Prepare must run before the first Apply.
            graphicsContext.SetPipelineState(this.pipelineState);

            graphicsContext.WriteConstantBuffer<cbuffer>(this.constantBuffer, ref this.data);
            graphicsContext.ResourceBindings.AttachTable(ref this.resourceTable);

            this.effectHolder.Apply(graphicsContext);

            // Detaching after the draw keeps the input from staying bound for later passes.
            graphicsContext.ResourceBindings.DetachTable(ref this.resourceTable);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.constantBuffer.Dispose();
            this.effectHolder.Dispose();
            this.resourceTable.Dispose();

            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
