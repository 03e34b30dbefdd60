namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// The god rays effect.
    /// </summary>
    [ComVisible(false)]
    public class GodRaysEffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Multipass shader collection.
        /// </summary>
        private GodRaysShaders shaders;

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
        /// Passes count to use.
        /// </summary>
        private GodRaysShaders.SampleCount sampleCount;

        /// <summary>
        /// Constant buffer data.
        /// </summary>
        private cbData data;

        /// <summary>
        /// Constant buffer struct.
        /// </summary>
        private struct cbData
        {
            /// <summary>
            /// The light position.
            /// </summary>
            public Vector2 lightPos;

            /// <summary>
            /// The illumination decay.
            /// </summary>
            public float illuminationDecay;

            /// <summary>
            /// The density.
            /// </summary>
            public float Density;

            /// <summary>
            /// The weight.
            /// </summary>
            public float Weight;

            /// <summary>
            /// The decay.
            /// </summary>
            public float Decay;

            /// <summary>
            /// The exposure.
            /// </summary>
            public float Exposure;
        }

        /// <summary>
        /// Gets the output.
        /// </summary>
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView ReadView
        {
            // The holder owns the output texture, so the view is only meaningful after Prepare has
            // sized it and Apply has drawn into it.
            get
            {
                return this.effectHolder.ReadView;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GodRaysEffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics Device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public GodRaysEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since every later field is created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // The constant buffer is sized from cbData, so any field added to the struct must also
            // be added to the shader's buffer in the same order.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
            // Shader collections are shared through the factory and must be handed back with
            // Release rather than disposed directly.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GodRaysShaders>(() => new GodRaysShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // Slot layout: one pixel shader resource at register 0, a linear clamp sampler at 0
            // and the constant buffer at 0; Prepare and Apply rely on these indices.
            this.resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(this.constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        /// <summary>
        /// Prepares the effect.
        /// </summary>
        /// <param name="input">Input texture.</param>
        /// <param name="lightPosition">Light position on screen space.</param>
        /// <param name="sampleCount">The sample count.</param>
        /// <param name="illuminationDecay">The illumination decay.</param>
        /// <param name="density">The density.</param>
        /// <param name="weight">The weight.</param>
        /// <param name="decay">The decay.</param>
        /// <param name="exposure">The exposure.</param>
        public void Prepare(Texture2dReadView input, Vector2 lightPosition, GodRaysShaders.SampleCount sampleCount = GodRaysShaders.SampleCount.ThirtyTwo, float illuminationDecay = 1.0f, float density = 1.0f, float weight = 1.0f, float decay = 1.0f, float exposure = 1.0f)
        {
            // Only stores the values here; they reach the GPU when Apply writes the constant
            // buffer.
            this.data = new cbData()
            {
                Decay = decay,
                Density = density,
                Exposure = exposure,
                illuminationDecay = illuminationDecay,
                lightPos = lightPosition,
                Weight = weight
            };

            this.sampleCount = sampleCount;

            // The output takes the input's size, so a 1920x1080 input gives a 1920x1080 result; a
            // null input throws here.
            this.effectHolder.SetProperties(input.Size, null);

            // Binds the input into set 0, slot 0, matching the single resource entry built in the
            // constructor.
            this.resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }

        /// <summary>
        /// Applies this effect.
        /// </summary>
        /// <param name="graphicsContext">Graphics context.</param>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // The sample count chooses which compiled pipeline state is used, not a value in the
            // constant buffer.
            var ps = this.shaders.GetPipelineState(this.sampleCount);

            graphicsContext.SetPipelineState(ps);

            graphicsContext.SetPipelineState(ps);

            // Constants are uploaded before the table is attached and the draw runs, so the pass
            // sees this frame's values.
            graphicsContext.WriteConstantBuffer<cbData>(this.constantBuffer, ref this.data);
            graphicsContext.ResourceBindings.AttachTable(ref this.resourceTable);

            this.effectHolder.Apply(graphicsContext);

            // Detaching after the draw keeps the input from staying bound when it is used as a
            // render target later.
            graphicsContext.ResourceBindings.DetachTable(ref this.resourceTable);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The shared collection goes back to the factory; the remaining resources are owned by
            // this effect and disposed directly.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

            this.constantBuffer.Dispose();
            this.effectHolder.Dispose();
            this.resourceTable.Dispose();
        }
    }
}
