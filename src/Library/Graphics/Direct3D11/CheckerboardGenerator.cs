/*
 * Renders a two-color checkerboard into a texture through one single-pass render command. The
 * constructor creates a dynamic constant buffer, gets the shader collection from the device
 * factory and binds the buffer to the pixel stage. It also sets the only pipeline state and
 * registers WriteData as a callback. Apply stores its arguments in the CPU-side struct c, sets the
 * output and pushes the command. WriteData then copies c into the GPU buffer, so it uploads
 * whatever c holds when the callback runs. Dispose releases the shader collection, the buffer and
 * the command.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
[ComVisible(false)]
public class CheckerboardGenerator : IDisposable
{
	private readonly Direct3D11GraphicsDevice graphicsDevice;
	private readonly CheckerBoardShaders shaders;
	private readonly SinglePassRenderCommand renderCommand;
	private readonly DynamicConstantBuffer constantBuffer;
	/// <summary>
	/// CPU-side copy of the constants; its field order and sizes fix the bytes WriteData uploads.
	/// </summary>
	private cbuffer c = default(cbuffer);

	public Texture2dReadView ReadView
	{ get { return renderCommand.ReadView; } }

	public CheckerboardGenerator(Direct3D11GraphicsDevice graphicsDevice)
	{
		if (graphicsDevice == null)
		{
			throw new ArgumentNullException("graphicsDevice");
		}

		this.graphicsDevice = graphicsDevice;

		constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

		this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new CheckerBoardShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

		var layout = new ResourceBindingTableBuilder()
			.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

		renderCommand = new SinglePassRenderCommand(this.graphicsDevice, layout, "Checkerboard");

		renderCommand.SetPipelineState(shaders.GetPipelineState());

		renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);

		renderCommand.AddCallback(this.WriteData);
	}


	// Checkerboard shader

	public Texture2dReadView Apply(Size2 outputSize, bool generateMips, Color4 color1, Color4 color2, int x, int y)
	{
		// Output size, mip generation and format are set again on every call, so one generator can
		// render different sizes.
		renderCommand.SetOutputProperties(outputSize, generateMips, Format.R8G8B8A8_UNorm);

		c.color1 = color1;
		c.color2 = color2;
		c.x = x;
		c.y = y;

		graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);

		return renderCommand.ReadView;
	}

	private void WriteData(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.WriteConstantBuffer(constantBuffer, ref c);
	}

	public void Dispose()
	{
		graphicsDevice.ShaderCollectionFactory.Release(shaders);

		constantBuffer.Dispose();

		renderCommand.Dispose();
	}

	private struct cbuffer
	{
		public Color4 color1;
		public Color4 color2;
		public int x;
		public int y;
	}
}
}
