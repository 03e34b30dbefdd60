namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Compositing;
    using SharpDX;

    /// <summary>
    /// UV Remap effect.
    /// </summary>
    [ComVisible(false)]
    public class UVRemapEffect : IDisposable
    {
        /// <summary>
        /// The graphics device.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Basic shaders.
        /// </summary>
        private UVRemapShaders shaders;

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
        /// The pipeline state.
        /// </summary>
        private PipelineState pipelineState;

        /// <summary>
        /// Constant buffer data.
        /// </summary>
        private Vector2 cbufferData;

        /// <summary>
        /// Gets the output.
        /// </summary>
        public SeldaVik.Graphics.Direct3D11.Texture2dReadView ReadView
        {
            get
            {
                return this.effectHolder.ReadView;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UVRemapEffect" /> class.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        /// <exception cref="ArgumentNullException">Argument <c>graphicsDevice</c> is null.</exception>
        public UVRemapEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Fails early, since every later resource is created through this device.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;

            // The buffer is created for a Vector3 while Apply writes a Vector2, so only the first
            // two floats are filled.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UVRemapShaders>(() => new UVRemapShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            this.effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // Two shader resources at set 0: slot 0 is the colour texture, slot 1 the UV texture.
            this.resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(this.constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        /// <summary>
        /// Prepares the effect.
        /// </summary>
        /// <param name="colorTexture">Color texture.</param>
        /// <param name="uvTexture">The UV texture.</param>
        /// <param name="sizeAsColor">Indicates if color texture size should be used (otherwise, the UV texture size will be used).</param>
        /// <param name="uvInPixelCoordinates">Indicates if the UV is in pixel coordinates (otherwise, the UV is [0, 1] normalized).</param>
        public void Prepare(Texture2dReadView colorTexture, Texture2dReadView uvTexture, bool sizeAsColor, bool uvInPixelCoordinates)
        {
            // The output size follows either the colour or the UV texture, e.g. a 512x512 UV map
            // over a 1920x1080 image gives 512x512 when sizeAsColor is false.
            if (sizeAsColor)
            {
                this.effectHolder.SetProperties(colorTexture.Size, null);
            }
            else
            {
                this.effectHolder.SetProperties(uvTexture.Size, null);
            }

            // Slot order must match the shader: colour first, UV second.
            this.resourceTable.SetShaderResource(0, 0, colorTexture.View.NativePointer);
            this.resourceTable.SetShaderResource(0, 1, uvTexture.View.NativePointer);
            this.pipelineState = this.shaders.GetPipelineState();

            // Pixel UVs are scaled by the reciprocal of the colour size, e.g. a width of 1920
            // gives 1/1920 so U=960 maps to 0.5; normalized UVs use a scale of 1.
            if (uvInPixelCoordinates)
            {
                this.cbufferData.X = 1.0f / colorTexture.Size.Width;
                this.cbufferData.Y = 1.0f / colorTexture.Size.Height;
            }
            else
            {
                this.cbufferData.X = 1.0f;
                this.cbufferData.Y = 1.0f;
            }
        }

        /// <summary>
        /// Applies this effect.
        /// </summary>
        /// <param name="graphicsContext">Graphics context.</param>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetPipelineState(this.pipelineState);

            // Uploads the scale computed in Prepare before the table is attached and the pass
            // drawn.
            graphicsContext.WriteConstantBuffer<Vector2>(this.constantBuffer, ref this.cbufferData);
            graphicsContext.ResourceBindings.AttachTable(ref this.resourceTable);

            this.effectHolder.Apply(graphicsContext);

            graphicsContext.ResourceBindings.DetachTable(ref this.resourceTable);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Owned resources are disposed directly; the shared collection is returned to the
            // factory.
            this.constantBuffer.Dispose();
            this.effectHolder.Dispose();
            this.resourceTable.Dispose();

            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
