/*
 * Draws 1D textures as 2D 8-bit RGBA images on a Direct3D 11 device, either as a colour gradient,
 * a line plot, or a plot selected by an index. Setup follows the same pattern as DebugViews: one
 * shader collection, one dynamic constant buffer holding a single Vector4, and one single-pass
 * render command. That command has a pixel-stage shader resource, a constant buffer and a static
 * linear-clamp sampler. Each method packs its parameters into the shared Vector4, then sets the
 * output size, input view and pipeline state on the shared command. It then pushes the command to
 * the command encoder and returns the command's read view.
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
    public class Texture1dViews : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ShadersDebugViews1d shaders;
        private SinglePassRenderCommand renderCommand;
        private DynamicConstantBuffer cbuffer;
        /// <summary>
        /// Shared packing: Gradient1d uses all four components as a colour scale, the plots put
        /// scale in X and offset in Y, and Plot1dArray also puts the index in Z.
        /// </summary>
        private Vector4 data;

        public Texture1dViews(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new ShadersDebugViews1d(graphicsDevice);
            }, SchaderCollectionStorage.Default);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();

            // The sampler is built into the table as a static entry, so unlike the constant buffer
            // it needs no Set call after the command is created.
            var resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0,  ResourceBindingStageFlags.Pixel);

            this.renderCommand = new SinglePassRenderCommand(graphicsDevice, resourceTable, String.Empty);
            // Bound once because the constant buffer never changes; only the shader resource is
            // rebound on each call.
            this.renderCommand.ResourceTable.SetConstantBuffer(0, 0, cbuffer.NativePointer);
            this.renderCommand.AddCallback(new Action<Direct3D11GraphicsContext>(this.WriteData));
        }

        void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            // Copies whichever Vector4 the last Apply or ApplyPlotArray call left in data.
            graphicsContext.WriteConstantBuffer(cbuffer, ref data);
        }

        [Metadata("flt.library.graphics.direct3d11.debug.viewgradient1d", "Gradient1d", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView Apply([Default(true)] bool enabled,
                                              Texture1dReadView input,
                                              bool useCustomWidth,
                                              [Default(128)] int width,
                                              [Default(32)] int height,
                                              [Default(new float[] { 1f, 1f, 1f, 1f })] Color4 colorScale)
        {
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }

            var inputFormat = input.View.Description.Format;

            // The width is the input's width unless useCustomWidth is set, and the height always
            // comes from the parameter, e.g. a 256-texel input with defaults gives a 256×32 image.
            this.renderCommand.SetOutputProperties(new Size2(useCustomWidth ? width : input.Width, height), false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);
            
            // The explicit conversion maps the colour's R, G, B and A to X, Y, Z and W, so the
            // default colour gives (1, 1, 1, 1).
            this.data = (Vector4)colorScale;
            // R8_UNorm, R16_UNorm and R32_Float use the single-channel gradient; every other
            // format goes to the multi-channel pipeline.
            switch (inputFormat)
            {
                case Format.R8_UNorm:
                case Format.R16_UNorm:
                case Format.R32_Float:
                    this.renderCommand.SetPipelineState(shaders.GradientSingleChannel());
                    break;
                default:
                    this.renderCommand.SetPipelineState(shaders.GradientMultiChannel());
                    break;
            }

            this.renderCommand.Name = "Gradient1d";
            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            return this.renderCommand.ReadView;
        }

        [Metadata("flt.library.graphics.direct3d11.debug.viewplot1d", "Plot1d", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView Apply([Default(true)] bool enabled,
                                        Texture1dReadView input,
                                        bool useCustomWidth,
                                        [Default(128)] int width,
                                        [Default(32)] int height,
                                        float scale = 1f,
                                        float offset = 0f)
        {
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }
            
            var inputFormat = input.View.Description.Format;

            this.data.X = scale;
            this.data.Y = offset;

            this.renderCommand.SetOutputProperties(new Size2(useCustomWidth ? width : input.Width, height), false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);
            // The target is cleared to black so the plot is drawn over a plain background.
            this.renderCommand.ClearColor = SharpDX.Color4.Black;
            this.renderCommand.SetPipelineState(shaders.Plot());

            this.renderCommand.Name = "Plot1d";
            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            return this.renderCommand.ReadView;
        }

        [Metadata("flt.library.graphics.direct3d11.debug.viewplot1darray", "Plot1dArray", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Content("Output", ContentAttributeType.Texture)]
        [Operator(false)]
        public Texture2dReadView ApplyPlotArray([Default(true)] bool enabled,
                                                Texture1dReadView input,
                                                bool useCustomWidth,
                                                [Default(128)] int width,
                                                [Default(32)] int height,
                                                int index = 0,
                                                float scale = 1f,
                                                float offset = 0f)
        {
            if (!enabled)
            {
                return null;
            }

            if (input == null)
            {
                return null;
            }
            
            var inputFormat = input.View.Description.Format;

            this.data.X = scale;
            this.data.Y = offset;
            // The int index is stored as a float in the constant buffer, e.g. index 3 is written
            // as 3.0f.
            this.data.Z = index;

            this.renderCommand.SetOutputProperties(new Size2(useCustomWidth ? width : input.Width, height), false, Format.R8G8B8A8_UNorm);
            this.renderCommand.ResourceTable.SetShaderResource(0, 0, input.View.NativePointer);
            this.renderCommand.ClearColor = SharpDX.Color4.Black;
            this.renderCommand.SetPipelineState(shaders.PlotArray());

            this.renderCommand.Name = "Plot1dArray";
            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);

            return this.renderCommand.ReadView;
        }

        public void Dispose()
        {
            // Releases the shader collection through its factory, then disposes the command and
            // the constant buffer created in the constructor.
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);

            this.renderCommand.Dispose();
            this.cbuffer.Dispose();
        }
    }
}
