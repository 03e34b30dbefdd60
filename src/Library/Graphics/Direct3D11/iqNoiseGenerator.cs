/*
 * Renders noise into a four-channel texture through one single-pass render command. A dynamic
 * constant buffer is bound for the pixel stage and filled by the WriteData callback from the
 * struct c. Apply writes frequency, offset, power, strength and value offset into c. It then
 * chooses the ridged or plain pipeline from ridge, sets the output and pushes the command. ridge
 * picks the shader only and is not written to the constants.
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
public class iqNoiseGenerator : IDisposable
{
	private readonly Direct3D11GraphicsDevice graphicsDevice;
	private readonly iQNoiseShaders shaders;
	private readonly DynamicConstantBuffer constantBuffer;
	private readonly SinglePassRenderCommand renderCommand;

	private cbuffer c = default(cbuffer);

	private bool ridge;

	public Texture2dReadView ReadView
	{ get { return renderCommand.ReadView; } }

	public iqNoiseGenerator(Direct3D11GraphicsDevice graphicsDevice)
	{
		if (graphicsDevice == null)
		{
			throw new ArgumentNullException("graphicsDevice");
		}

		this.graphicsDevice = graphicsDevice;

		constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

		this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new iQNoiseShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

		var layout = new ResourceBindingTableBuilder()
			.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

		renderCommand = new SinglePassRenderCommand(this.graphicsDevice, layout, "iqNoise");

		renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);

		this.renderCommand.AddCallback(this.WriteData);
	}

	// iqNoise shader

	public Texture2dReadView Apply(Size2 outputSize, Vector2 frequency, Vector2 offset, float strength, float power, float valueOffset, bool ridge, bool floatingPoint, bool generateMips)
	{
		this.ridge = ridge;
		c.frequency = frequency;
		c.offset = offset;
		c.power = power;
		c.strength = strength;
		c.valueOffset = valueOffset;

		// sets the shader to be used
		if (ridge)
		{
			var pipelineState = shaders.GetPipelineStateRidge();
			renderCommand.SetPipelineState(pipelineState);
		}
		else
		{
			var pipelineState = shaders.GetPipelineState();
			renderCommand.SetPipelineState(pipelineState);
		}

		// floatingPoint chooses between 32-bit float and 8-bit UNorm, but the output always has
		// four channels.
		renderCommand.SetOutputProperties(outputSize, generateMips, floatingPoint ? Format.R32G32B32A32_Float : Format.R8G8B8A8_UNorm);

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
	/// Two Vector2 values fill the first 16-byte register and three floats follow, 28 bytes in all.
	/// Apply's strength and power parameters arrive in the opposite order to these fields, but each
	/// is assigned by name.
	/// </summary>
	private struct cbuffer
	{
		public Vector2 frequency;
		public Vector2 offset;
		public float power;
		public float strength;
		public float valueOffset;
	}
}
}
