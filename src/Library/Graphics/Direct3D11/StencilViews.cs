/*
 * Renders a debug view that tests each pixel of an input texture against a reference value and
 * returns the result as an RGBA8 texture of the input's size. The constructor builds the shader
 * collection, a dynamic constant buffer holding one unsigned value, and a single-pass render
 * command whose pixel-stage binding table holds one shader resource, one constant buffer and one
 * sampler. Each Stencil call stores the reference value in a field, picks one of two pipeline
 * states, binds the input view and pushes the command to the device's encoder. A callback
 * registered on the command copies that field into the constant buffer.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;

using SharpDXDevice = SharpDX.Direct3D11.Device;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class StencilViews : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ShadersDebugViews shaders;
        private SinglePassRenderCommand renderCommand;
        private DynamicConstantBuffer cbuffer;
        /// <summary>
        /// A single unsigned value, uploaded as the whole pixel-shader constant buffer by the write
        /// callback.
        /// </summary>
        private uint data;

        public StencilViews(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            
            this.graphicsDevice = graphicsDevice;

            // The collection is created through the device's factory from a construction delegate,
            // and Dispose hands it back to the same factory.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new ShadersDebugViews(graphicsDevice);
            }, SchaderCollectionStorage.Default);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<uint>();

            // Slot 0 of each kind is used: the shader resource gets the input view, the constant
            // buffer gets the reference value, and the sampler gets the point-clamp state, all for
            // the pixel stage only.
            var resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddConstantBufferEntry (0, 1, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry        (0, 1, ResourceBindingStageFlags.Pixel);

            this.renderCommand = new SinglePassRenderCommand(this.graphicsDevice, resourceTable, String.Empty);
            // The constant buffer and sampler stay the same across calls, so they are bound once
            // here; only the shader resource is rebound in Stencil.
            this.renderCommand.ResourceTable.SetConstantBuffer(0, 0, cbuffer.NativePointer);
            this.renderCommand.ResourceTable.SetSampler(0, 0, this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp).NativePointer);
            // The callback reads the data field when it is invoked, not a copy taken here, so it
            // uploads whatever value Stencil last stored.
            this.renderCommand.AddCallback(new Action<Direct3D11GraphicsContext>(this.WriteData));
        }

        void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(cbuffer, ref data);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.stencilcheck", "ViewStencil", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView Stencil([Default(true)] bool enabled,
                                         Texture2dReadView input, 
                                         uint referenceValue,
                                         bool checkBit)
        {
            // A disabled operator or a missing input returns null, and no command is pushed.
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }
            
            this.renderCommand.Name   = "StencilCheck";
            this.data = referenceValue;
            // Chooses the shader only; the reference value feeds both tests in the same way.
            if (checkBit)
            {
                this.renderCommand.SetPipelineState(shaders.GetStencilHasFlag());
            }
            else
            {
                this.renderCommand.SetPipelineState(shaders.GetStencilEqual());
            }
            
            // The output takes the input's size but always uses R8G8B8A8_UNorm, whatever the
            // input's format.
            this.renderCommand.SetOutputProperties(input.Size, false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            // The returned view belongs to the shared render command, which Dispose releases.
            return this.renderCommand.ReadView;
        }

        /// <summary>
        /// Same release order as the other debug views: shader collection first, then command and
        /// constant buffer.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);

            this.renderCommand.Dispose();
            this.cbuffer.Dispose();
        }
    }
}
