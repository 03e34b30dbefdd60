/*
 * Fills a 3D single-channel 32-bit float volume with noise on the GPU, using the compute shader
 * that Mode selects. Set sizes the volume, creating it on first use or when the size changes. It
 * then queues a named command whose task, Process, uploads Data, binds the prebuilt binding table,
 * dispatches and unbinds. The volume is read back through Result.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ComVisible(false)]
    public class iqNoiseVolume3d : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private iqNoiseVolumeShaders shaders;
        private DynamicConstantBuffer cbuffer;
        private WriteableTexture3d outputVolume;
        private Texture3dUnorderedView outputVolumeWriteView;
        private Texture3dReadView outputVolumeReadView;

        /// <summary>
        /// Prebuilt bindings: one compute constant buffer at slot 0 and one compute write view at
        /// slot 0. The constant buffer pointer is set once in the constructor, the write view each
        /// time the volume is created.
        /// </summary>
        private ResourceBindingTable table;

        public Texture3dReadView Result
        {
            get { return this.outputVolumeReadView; }
        }


        /// <summary>
        /// Each Vector3 is followed by a float, so the pair fills one 16-byte constant register,
        /// matching HLSL packing.
        /// </summary>
        public struct cbData
        {
            public Vector3 frequency;
            public float strength;
            public Vector3 offset;
            public float referenceValue;
            public Int3 resolution;
        }
        public cbData Data;

        public VolumeNoiseMode Mode;


        public iqNoiseVolume3d(Direct3D11GraphicsDevice graphicsDevice, iqNoiseVolumeShaders shaders)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

            table = new ResourceBindingTableBuilder()
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Compute)
                .AddComputeWriteEntry(0, 1)
                .Build();

            table.SetConstantBuffer(0, 0, cbuffer.NativePointer);
        }

        /// <summary>
        /// Runs when the queued command executes, so it uses Data and Mode as they are then, not as
        /// they were when Set was called.
        /// </summary>
        private void Process(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(cbuffer, ref this.Data);

            graphicsContext.ResourceBindings.AttachTable(ref this.table);

            graphicsContext.SetComputeState(shaders.GetShader(this.Mode));

            // Covers the whole volume with 8x8x8 thread groups.
            graphicsContext.DispatchXYZ(outputVolume.Size3, new Int3(8, 8, 8));

            graphicsContext.ResourceBindings.DetachTable(ref this.table);
        }

        public void Set(Int3 size)
        {
            // A size change releases the volume and both views, which sends the code into the
            // creation branch below.
            if (outputVolume != null && outputVolume.Size3 != size)
            {
                Utilities.SafeDispose(ref this.outputVolume);
                Utilities.SafeDispose(ref this.outputVolumeWriteView);
                Utilities.SafeDispose(ref this.outputVolumeReadView);
            }

            if (outputVolume == null)
            {
                outputVolume = graphicsDevice.ResourceFactory.CreateWriteableVolume(size, SharpDX.DXGI.Format.R32_Float);
                outputVolumeReadView = outputVolume.AcquireReadView();
                outputVolumeWriteView = outputVolume.AcquireUnorderedView();

                // resolution is written only here, when the volume is created, and goes to the
                // shader with the rest of Data.
                this.Data.resolution = this.outputVolume.Size3;
                this.table.SetWriteView(0, 0, outputVolumeWriteView.View.NativePointer, 0);
            }

            // A command is queued on every call, even when the size is unchanged and nothing was
            // recreated.
            var command = new GraphicsCommand() { Name = "NoiseVolume", Task = Process };
            graphicsDevice.CommandEncoder.PushCommand(ref command);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.cbuffer);
            Utilities.SafeDispose(ref this.outputVolume);
            Utilities.SafeDispose(ref this.outputVolumeWriteView);
            Utilities.SafeDispose(ref this.outputVolumeReadView);
        }
    }
}
