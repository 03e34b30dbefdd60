/*
 * Renders procedural noise into a texture with one single-pass render command, filling a
 * pixel-stage constant buffer from Apply's arguments through the WriteData callback. The
 * constructor sets no pipeline state. Instead, each Apply call picks one from OutputType and mode.
 * mode only chooses the pipeline and is not written to the constants. SingleValue renders one
 * channel and the other output types render four. Each uses 32-bit float or 8-bit UNorm, depending
 * on floatingPoint.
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
public class NoiseGenerator : IDisposable
{
	private readonly Direct3D11GraphicsDevice graphicsDevice;
	private readonly NoisesShaders shaders;
	private readonly DynamicConstantBuffer constantBuffer;
	private readonly SinglePassRenderCommand renderCommand;

	private cbuffer c = default(cbuffer);

	public Texture2dReadView ReadView
	{ get { return renderCommand.ReadView; } }

	public NoiseGenerator(Direct3D11GraphicsDevice graphicsDevice)
	{
		if (graphicsDevice == null)
		{
			throw new ArgumentNullException("graphicsDevice");
		}

		this.graphicsDevice = graphicsDevice;

		this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

		this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new NoisesShaders(graphicsDevice), SchaderCollectionStorage.Default);

		var layout = new ResourceBindingTableBuilder()
			.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

		renderCommand = new SinglePassRenderCommand(this.graphicsDevice, layout, "Noises");

		renderCommand.ResourceTable.SetConstantBuffer(0, 0, constantBuffer.NativePointer);

		renderCommand.AddCallback(this.WriteData);
	}

	public enum OutputType
	{
		SingleValue,
		ColorValue,
		Gradient,
		GradientValue
	}

	/// <summary>
	/// The member values 0, 1 and 2 are copied into the quality constant, so reordering the members
	/// changes the integer the shader receives.
	/// </summary>
	public enum Interpolation
	{
		Linear,
		Cubic,
		Quintic
	}


	// Noises shader

	public Texture2dReadView Apply(Size2 outputSize, bool generateMips, OutputType outputType, bool floatingPoint, NoisesShaders.Mode mode, Color4 color, Vector3 offset, Vector3 frequency, float lacunarity, float persistence, int octaves, int initialSeed, Interpolation interpolation, float gamma, bool ridge, float bias, float scale, float epsilon)
	{
		c.color = color;
		c.offset = offset;
		c.persistence = persistence;
		c.frequency = frequency;
		c.lacunarity = lacunarity;
		c.octaves = octaves;
		c.initialSeed = initialSeed;
		c.quality = (int)interpolation;
		c.gamma = gamma;
		// Booleans are sent as int 1 or 0 because the struct holds ridge as an int.
		c.ridge = ridge ? 1 : 0;
		c.bias = bias;
		c.scale = scale;
		c.epsilon = epsilon;

		Format format;
		// Example: SingleValue with floatingPoint false gives R8_UNorm, and Gradient with
		// floatingPoint true gives R32G32B32A32_Float.
		if (outputType == OutputType.SingleValue)
		{
			format = floatingPoint ? Format.R32_Float : Format.R8_UNorm;
		}
		else
		{
			format = floatingPoint ? Format.R32G32B32A32_Float : Format.R8G8B8A8_UNorm;
		}

		renderCommand.SetOutputProperties(outputSize, generateMips, format);

		// sets the shader to be used
		if (outputType == OutputType.SingleValue)
		{
			var pipelineState = shaders.GetPipelineState_SingleChannel(mode);
			renderCommand.SetPipelineState(pipelineState);
		}
		else if (outputType == OutputType.ColorValue)
		{
			var pipelineState = shaders.GetPipelineState(mode);
			renderCommand.SetPipelineState(pipelineState);
		}
		else if (outputType == OutputType.Gradient)
		{
			var pipelineState = shaders.GetPipelineState_Gradient(mode);
			renderCommand.SetPipelineState(pipelineState);
		}
		else if (outputType == OutputType.GradientValue)
		{
			var pipelineState = shaders.GetPipelineState_GradientAlpha(mode);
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
	/// Each Vector3 is followed by a float so the pair fills one 16-byte register. This matches
	/// HLSL constant-buffer packing, where a vector may not cross a 16-byte boundary.
	/// </summary>
	private struct cbuffer
	{
		public Color4 color;
		public Vector3 offset;
		public float persistence;
		public Vector3 frequency;
		public float lacunarity;
		public int octaves;
		public int initialSeed;
		public int quality;
		public float gamma;
		public int ridge;
		public float bias;
		public float scale;
		public float epsilon;
	}
}
}
