/*
 * Runs FXAA anti-aliasing over an image in one pixel-shader pass at a chosen quality. Prepare
 * records the inverse texel size, the alpha flag, the input view and the quality. Apply later
 * looks up the pipeline for that quality, uploads the Settings struct, binds the table, runs the
 * pass and unbinds. Prepare must come before Apply, and the output is read through ReadView.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FxaaEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private FxaaShaders shaders;
        private DynamicConstantBuffer constantBuffer;
        private SinglePassEffectHolder effectHolder;

        private ResourceBindingTable resourceTable;
        private FxaaShaders.FxaaQuality quality;

        /// <summary>
        /// Mirrors the constant buffer layout and is written whole on each Apply.
        /// </summary>
        private Settings settings;

        public Texture2dReadView ReadView { get { return effectHolder.ReadView; } }

        public FxaaEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new FxaaShaders(graphicsDevice), SchaderCollectionStorage.Default);

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // Only the input view changes later; the anisotropic clamp sampler and the constant
            // buffer are fixed in the table here.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        public void Prepare(Texture2dReadView input, FxaaShaders.FxaaQuality Quality, bool PreserveAlpha)
        {
            // Takes the reciprocal of the size: 1920x1080 gives about (0.000521, 0.000926). A zero
            // width or height yields infinity, since float division does not throw.
            settings.invSize = new Vector2(1.0f / input.Size.Width, 1.0f / input.Size.Height);
            // Stored in an int as 1 or 0.
            settings.PreserveAlpha = PreserveAlpha ? 1 : 0;

            effectHolder.SetProperties(input.Size, null);
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
            this.quality = Quality;
        }


        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // state
            var pipelineState = shaders.GetPipelineState(quality);
            // The pipeline is looked up here from the quality stored by Prepare, not in Prepare
            // itself.
            graphicsContext.SetPipelineState(pipelineState);

            // constant buffer
            graphicsContext.WriteConstantBuffer(constantBuffer, ref settings);


            // srv
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            // apply
            effectHolder.Apply(graphicsContext);

            // detach
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            effectHolder.Dispose();
            resourceTable.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// The field order and types define the bytes copied into the constant buffer created for
        /// this struct, so changing them changes what the shader receives.
        /// </summary>
        public struct Settings
        {
            public Vector2 invSize;
            public int PreserveAlpha;
        }

    }

}
