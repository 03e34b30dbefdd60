/*
 * Maps each element of a structured input buffer through a curve held in a 1D texture on the GPU,
 * and writes one float per element to Result. The constructor wraps the CS1D compute shader in a
 * SingleOutputProcessor and hands it AddTableEntries, which records where the texture slot sits in
 * the binding table. Apply then fills the constant data and prepares the processor with the input
 * view. It plugs the texture into the recorded slot and queues the processor's work on the command
 * encoder.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    public class ApplyCurve : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        ApplyCurveShaders shaders;
        SingleOutputProcessor<cbData> processor;

        /// <summary>
        /// Index of the shader-resource entry added by AddTableEntries. Apply writes the texture
        /// view into this entry.
        /// </summary>
        int textureBindingEntry;

        [StructLayout(LayoutKind.Sequential)]
        public struct cbData
        {
            public int curveCount;
        }

        public ReadWriteStructuredBuffer Result { get { return processor.Result; } }

        public ApplyCurve(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ApplyCurveShaders>();

            // Each output element is one float. InputCount matches the single read view that Apply
            // passes to Prepare.
            var options = new SingleBufferProcessorOptions
            {
                ComputeShader = shaders.CS1D,
                GroupSize = 128,                
                OutputStride = SharpDX.Utilities.SizeOf<float>(),
                InputCount = 1,
            };

            processor = new SingleOutputProcessor<cbData>(graphicsDevice, options, AddTableEntries);
        }

        private void AddTableEntries(ResourceBindingTableBuilder builder)
        {
            // The count is read before the entry is added, so it is the index the new entry will
            // receive.
            textureBindingEntry = builder.ShaderResourceCount;
            // A linear clamp sampler is bound statically at slot 0 for the compute stage.
            builder.AddStaticSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Compute);

            builder.AddShaderResourcesEntry(1, 1, ResourceBindingStageFlags.Compute);
        }


        // apply
        public void Apply( StructuredBufferReadView readView, Texture1dReadView textureView )
        {
            processor.Data.curveCount = 1;
            processor.Prepare(new[] { readView });

            // This is set after Prepare, and only the raw native pointer is stored, so textureView
            // must stay undisposed until the queued work runs.
            processor.ResourceTable.SetShaderResource(textureBindingEntry, 0, textureView.View.NativePointer);

            // processor.Apply is queued here rather than called, so the GPU work happens when the
            // encoder runs its commands.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("ApplyCurve", processor.Apply);
        }

        /// <summary>
        /// Returns the shader collection to the factory instead of disposing it directly, then
        /// disposes the processor.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref processor);
        }
    }
}
