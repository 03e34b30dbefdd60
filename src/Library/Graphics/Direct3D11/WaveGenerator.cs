/*
 * Renders a wave pattern into an RGBA8 UNorm texture with one single-pass render command.
 * WriteData fills the command's pixel-stage constant buffer from the struct c. Apply copies its
 * arguments into c, stores booleans as 1 or 0 and computes the output aspect ratio. It then picks
 * the pipeline from mode and applyAlpha and pushes the command. mode and applyAlpha choose the
 * shader only and are not written to the constants.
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
public class WaveGenerator : IDisposable
{
	private readonly Direct3D11GraphicsDevice graphicsDevice;
	private readonly WaveShaders shaders;
	private readonly DynamicConstantBuffer constantBuffer;
	private readonly SinglePassRenderCommand renderCommand;

	private cbuffer c = default(cbuffer);

	public Texture2dReadView ReadView
	{ get { return renderCommand.ReadView; } }

	public WaveGenerator(Direct3D11GraphicsDevice graphicsDevice)
	{
		if (graphicsDevice == null)
		{
			throw new ArgumentNullException("graphicsDevice");
		}

		this.graphicsDevice = graphicsDevice;

		constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

		this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new WaveShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

		var layout = new ResourceBindingTableBuilder()
			.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

		renderCommand = new SinglePassRenderCommand(this.graphicsDevice, layout, "Wave");

		renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);

		renderCommand.AddCallback(this.WriteData);
	}


	// Wave shader

	public Texture2dReadView Apply(Size2 outputSize, bool generateMips, WaveShaders.Mode mode, Color4 color, float frequency, float offset, bool soft, bool invert, bool flipY, float gamma, bool applyAlpha)
	{
		c.color = color;
		c.frequency = frequency;
		c.offset = offset;
		c.soft = soft ? 1 : 0;
		// Width is cast to float first so the division is not integer division: 1920 by 1080 gives
		// about 1.778 rather than 1. A zero height yields infinity or NaN instead of an exception.
		c.ratio = (float)outputSize.Width / outputSize.Height;
		c.invert = invert ? 1 : 0;
		c.flipY = flipY ? 1 : 0;
		c.gamma = gamma;

		renderCommand.SetOutputProperties(outputSize, generateMips, Format.R8G8B8A8_UNorm);

		// sets the shader to be used

		if (applyAlpha)
		{
			var pipelineState = shaders.GetPipelineStateAlpha(mode);
			renderCommand.SetPipelineState(pipelineState);
		}
		else
		{
			var pipelineState = shaders.GetPipelineState(mode);
			renderCommand.SetPipelineState(pipelineState);
		}

		graphicsDevice.CommandEncoder.PushBaseCommand(renderCommand);

		return renderCommand.ReadView;
	}

	private void WriteData(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.WriteConstantBuffer(constantBuffer, ref c);
	}

	public void Dispose()
	{
		constantBuffer.Dispose();

		renderCommand.Dispose();

		graphicsDevice.ShaderCollectionFactory.Release(shaders);
	}

	/// <summary>
	/// Seven 4-byte scalars follow the 16-byte color, 44 bytes in all.
	/// </summary>
	private struct cbuffer
	{
		public Color4 color;
		public float frequency;
		public float offset;
		public int soft;
		public float ratio;
		public int invert;
		public int flipY;
		public float gamma;
	}
}
}
