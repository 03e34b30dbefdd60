/*
 * Renders debug images of 2D and 3D textures on a Direct3D 11 device: 2D and 3D distance fields,
 * and one slice of a volume, each drawn into an 8-bit RGBA 2D output. The constructor builds one
 * shader collection, one dynamic constant buffer and one single-pass render command. That
 * command's pixel-stage table holds one shader resource, one constant buffer and a point-clamp
 * sampler. Each view method fills the shared data struct, then points the command at its pipeline
 * state, output size and input view. It then pushes the command to the device's command encoder
 * and returns the command's read view. WriteData is registered on the command as a callback that
 * copies the data struct into the constant buffer.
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
    public class DebugViews : IDisposable
    {
        /// <summary>
        /// Values that WriteData copies into the constant buffer; the field order and types fix the
        /// byte layout, so they must stay in step with the shaders' constant buffer declaration.
        /// </summary>
        private struct cbData
        {
            public Vector4 Scale;
            public float zSlice;
            public float referenceValue;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private ShadersDebugViews shaders;
        private SinglePassRenderCommand renderCommand;
        private DynamicConstantBuffer cbuffer;
        /// <summary>
        /// One instance is shared by all three view methods, and each of them rewrites all three
        /// fields before pushing the command.
        /// </summary>
        private cbData data;

        public DebugViews(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Throws before any shader, buffer or command is created, so a failed construction
            // leaves nothing to dispose.
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            
            this.graphicsDevice = graphicsDevice;

            // The collection comes from the device's factory and is handed back through that
            // factory's Release in Dispose, rather than being disposed directly.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new ShadersDebugViews(graphicsDevice);
            }, SchaderCollectionStorage.Default);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

            // One slot of each kind at index 0, pixel stage only; these indices match the
            // SetConstantBuffer and SetSampler calls below and the SetShaderResource calls in the
            // view methods.
            var resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddConstantBufferEntry (0, 1, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry        (0, 1, ResourceBindingStageFlags.Pixel);

            this.renderCommand = new SinglePassRenderCommand(this.graphicsDevice, resourceTable, String.Empty);
            // The constant buffer and sampler never change, so they are bound once here; only the
            // shader resource is rebound on each call.
            this.renderCommand.ResourceTable.SetConstantBuffer(0, 0, cbuffer.NativePointer);
            this.renderCommand.ResourceTable.SetSampler(0, 0, this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp).NativePointer);
            this.renderCommand.AddCallback(new Action<Direct3D11GraphicsContext>(this.WriteData));
        }

        void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            // Passing data by ref writes whatever values the most recent view method stored in the
            // struct.
            graphicsContext.WriteConstantBuffer(cbuffer, ref data);
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.viewsdf2d", "ViewDistanceField2d", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView ViewDistanceField2d([Default(true)] bool enabled,
                                                     Texture2dReadView input, 
                                                     float referenceValue = 0, 
                                                     float scale = 1f)
        {
            // A disabled node or a missing input returns null without touching the data struct or
            // pushing the command.
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }
            
            // The Vector4 constructor copies the single scale into all four components, e.g. scale
            // 2 gives (2, 2, 2, 2); zSlice is 0 because a 2D input has no depth.
            this.data.Scale          = new Vector4(scale);
            this.data.zSlice         = 0;
            this.data.referenceValue = referenceValue;

            this.renderCommand.Name   = "ViewDistanceFileField2d";
            this.renderCommand.SetPipelineState(shaders.GetSdf2dView());
            // The output has the same width and height as the input, so there is no resampling in
            // size.
            this.renderCommand.SetOutputProperties(input.Size, false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            return this.renderCommand.ReadView;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.viewsdf3d", "ViewDistanceField3d", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView ViewDistanceField3d([Default(true)] bool enabled,
                                                     Texture3dReadView input, 
                                                     float slice = 0, 
                                                     float referenceValue = 0, 
                                                     float scale = 1f)
        {
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }
            
            this.data.Scale          = new Vector4(scale);
            this.data.zSlice         = slice;
            this.data.referenceValue = referenceValue;

            this.renderCommand.Name = "ViewDistanceFileField3d";
            this.renderCommand.SetPipelineState(shaders.GetSdf3dView());
            // Only X and Y of the 3D size are used, so a 64×64×32 volume gives a 64×64 image; the
            // depth to show is passed through zSlice instead.
            this.renderCommand.SetOutputProperties(new Size2(input.Size.X, input.Size.Y), false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            return this.renderCommand.ReadView;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.viewvolume3d", "ViewVolumeSlice3d", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView ViewVolume3d([Default(true)] bool enabled,
                                              Texture3dReadView input, 
                                              float slice,
                                              [Default(1f)] Vector4 scale)
        {
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }

            // Takes a full Vector4 so each channel can be scaled on its own; referenceValue is
            // reset to 0 so a value left by a distance-field call does not carry over.
            this.data.Scale          = scale;
            this.data.zSlice         = slice;
            this.data.referenceValue = 0;
            
            this.renderCommand.Name = "ViewVolumeSlice3d";
            this.renderCommand.SetPipelineState(shaders.GeVolumeSliceView());
            this.renderCommand.SetOutputProperties(new Size2(input.Size.X, input.Size.Y), false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            return this.renderCommand.ReadView;
        }

        public void Dispose()
        {
            // Releases the shader collection through its factory, then disposes the command and
            // the constant buffer that the constructor created.
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);

            this.renderCommand.Dispose();
            this.cbuffer.Dispose();
        }
    }
}
