/*
 * Wraps a data sink and a register slot into an object that binds the sink's value to the graphics
 * context for the shader stages in its flags. Attach reads the sink's Value when it is called, so
 * each call binds the latest value. Detach clears the same slot for the same stages. Buffer views
 * go through AttachBufferReadView, texture views through AttachTextureReadView and samplers
 * through AttachSampler. ShaderInputReflector creates these objects from reflected resources and
 * calls Attach and Detach.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    /// <summary>
    /// Binds a raw buffer read view; ShaderInputReflector creates one for each reflected
    /// ByteAddressBuffer resource.
    /// </summary>
    public class RawBufferReadViewResourceProperty : IShaderResourceProperty
    {
        /// <summary>
        /// Source of the view; its Value is read on every Attach, not captured here.
        /// </summary>
        private readonly IDataSink<RawBufferReadView> input;
        /// <summary>
        /// Bind point taken from reflection; Attach and Detach use the same slot, so Detach clears
        /// what Attach set.
        /// </summary>
        private readonly int                           slot;
        /// <summary>
        /// Stage flags naming which shader stages receive the binding.
        /// </summary>
        private          ResourceBindingStageFlags     binding;

        public RawBufferReadViewResourceProperty(IDataSink<RawBufferReadView> input, int slot, ResourceBindingStageFlags binding)
        {
            this.input = input;
            this.slot = slot;
            this.binding = binding;
        }

        public void Attach(Direct3D11GraphicsContext context) => context.ResourceBindings.AttachBufferReadView(input.Value, slot, binding);

        public void Detach(Direct3D11GraphicsContext context) => context.ResourceBindings.DetachResourceReadView(slot, binding);
    }

    /// <summary>
    /// Binds a structured buffer read view through the same buffer-view path as the raw buffer
    /// property.
    /// </summary>
    public class StructuredBufferReadViewResourceProperty : IShaderResourceProperty
    {
        private readonly IDataSink<StructuredBufferReadView> input;
        private readonly int                                 slot;
        private          ResourceBindingStageFlags           binding;


        public StructuredBufferReadViewResourceProperty(IDataSink<StructuredBufferReadView> input, int slot, ResourceBindingStageFlags binding)
        {
            this.input = input;
            this.slot = slot;
            this.binding = binding;
        }

        public void Attach(Direct3D11GraphicsContext context) => context.ResourceBindings.AttachBufferReadView(input.Value, slot, binding);

        public void Detach(Direct3D11GraphicsContext context) => context.ResourceBindings.DetachResourceReadView(slot, binding);
    }

    /// <summary>
    /// The texture properties differ only in view type; 1D, 2D and 3D all bind through
    /// AttachTextureReadView.
    /// </summary>
    public class Texture1dReadViewResourceProperty : IShaderResourceProperty
    {
        private readonly IDataSink<Texture1dReadView> input;
        private readonly int                          slot;
        private          ResourceBindingStageFlags    binding;

        public Texture1dReadViewResourceProperty(IDataSink<Texture1dReadView> input, int slot, ResourceBindingStageFlags binding)
        {
            this.input = input;
            this.slot = slot;
            this.binding = binding;
        }

        public void Attach(Direct3D11GraphicsContext context) => context.ResourceBindings.AttachTextureReadView(input.Value, slot, binding);

        public void Detach(Direct3D11GraphicsContext context) => context.ResourceBindings.DetachResourceReadView(slot, binding);
    }

    public class Texture2dReadViewResourceProperty : IShaderResourceProperty
    {
        private readonly IDataSink<Texture2dReadView> input;
        private readonly int                          slot;
        private          ResourceBindingStageFlags    binding;

        public Texture2dReadViewResourceProperty(IDataSink<Texture2dReadView> input, int slot, ResourceBindingStageFlags binding)
        {
            this.input = input;
            this.slot = slot;
            this.binding = binding;
        }

        public void Attach(Direct3D11GraphicsContext context) => context.ResourceBindings.AttachTextureReadView(input.Value, slot, binding);

        public void Detach(Direct3D11GraphicsContext context) => context.ResourceBindings.DetachResourceReadView(slot, binding);
    }

    public class Texture3dReadViewResourceProperty : IShaderResourceProperty
    {
        private readonly IDataSink<Texture3dReadView> input;
        private readonly int                          slot;
        private          ResourceBindingStageFlags    binding;

        public Texture3dReadViewResourceProperty(IDataSink<Texture3dReadView> input, int slot, ResourceBindingStageFlags binding)
        {
            this.input = input;
            this.slot = slot;
            this.binding = binding;
        }

        public void Attach(Direct3D11GraphicsContext context) => context.ResourceBindings.AttachTextureReadView(input.Value, slot, binding);

        public void Detach(Direct3D11GraphicsContext context) => context.ResourceBindings.DetachResourceReadView(slot, binding);
    }

    /// <summary>
    /// Binds a sampler state to its sampler slot for the given stages.
    /// </summary>
    public class SamplerResourceProperty : IShaderResourceProperty
    {
        private readonly IDataSink<SamplerState> input;
        private readonly int                     slot;
        private          ResourceBindingStageFlags binding;

        public SamplerResourceProperty(IDataSink<SamplerState> input, int slot, ResourceBindingStageFlags binding)
        {
            this.input = input;
            this.slot = slot;
            this.binding = binding;
        }

        public void Attach(Direct3D11GraphicsContext context) => context.ResourceBindings.AttachSampler(input.Value, slot, binding);

        /// <summary>
        /// Sampler slots are not cleared here, so the last sampler stays bound after Detach.
        /// </summary>
        public void Detach(Direct3D11GraphicsContext context)
        {
        }
    }
}
