/*
 * Drives a tessellation stage that displaces geometry with a height texture. Hull and domain
 * shaders are chosen per TesselationMode from a shared shader collection, and a dynamic constant
 * buffer carries the factors. Setup binds that buffer to the hull and domain stages, and binds the
 * displacement texture and a linear-wrap sampler to the domain stage. Apply uploads the current
 * Factors, and Clean unbinds the texture.
 */
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SharpDX.Direct3D;
using SharpDX;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11;

/// <summary>
/// A tesselator that support higher tesselation factors, may generate less vertices with no gpu support.
/// </summary>
[ComVisible(false)]
public class DisplacementMapTesselator : IDirect3D11Tesselator, System.IDisposable
{
	/// <summary>
	/// Layout of the constant buffer written by Apply; the field order and sizes define what the
	/// shaders read, so any change here has to be matched in the shader code.
	/// </summary>
	public struct cbFactors
	{
		public Vector4 tesselFactors;

		public float heightMapMipLevel;

		public float heightScale;
	}

	private readonly Direct3D11GraphicsDevice graphicsDevice;

	/// <summary>
	/// Setting whether this modifier is enabled or not
	/// </summary>
	private bool enabled;

	private TesselatorShaders shaders;

	private DynamicConstantBuffer factorBuffer;

	private Texture2dReadView displacementMapTexture;

	/// <summary>
	/// The tesselator mode
	/// </summary>
	public TesselationMode TesselationMode;

	public bool Enabled
	{
		get
		{
			// Reports enabled only when a displacement texture has also been supplied, so setting
			// Enabled to true without a texture still reads back false.
			if (enabled)
			{
				return displacementMapTexture != null;
			}
			return false;
		}
		set
		{
			enabled = value;
		}
	}

	public cbFactors Factors;

	/// <summary>
	/// Gets or sets the topology.
	/// </summary>
	/// <value>The topology.</value>
	public PrimitiveTopology Topology { get; set; }

	public HullShaderResource HullShader => shaders.GetHullShader(TesselationMode);

	public DomainShaderResource DomainShader => shaders.GetDomainShader(TesselationMode);

	public Texture2dReadView DisplacementMapTexture
	{
		set
		{
			displacementMapTexture = value;
		}
	}

	public DisplacementMapTesselator(Direct3D11GraphicsDevice graphicsDevice)
	{
		this.graphicsDevice = graphicsDevice;
		factorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFactors>();
		Topology = PrimitiveTopology.PatchListWith3ControlPoints;
		// The collection comes from the device's factory and is handed back through Release in
		// Dispose rather than disposed directly.
		shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TesselatorShaders>(SchaderCollectionStorage.Default);
	}

	public void Setup(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.ResourceBindings.AttachConstantBuffer(factorBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);
		graphicsContext.ResourceBindings.AttachTextureReadView(displacementMapTexture, 0, ResourceBindingStageFlags.Domain);
		graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Domain);
	}

	public void Clean(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Domain);
	}

	/// <summary>
	/// Copies the whole Factors struct into the constant buffer on every call, so changes to
	/// Factors reach the shaders only after the next Apply.
	/// </summary>
	public void Apply(Direct3D11GraphicsContext graphicsContext, int renderIndex)
	{
		graphicsContext.WriteConstantBuffer(factorBuffer, ref Factors);
	}

	public void Dispose()
	{
		SeldaVik.Core.Utilities.SafeDispose(ref factorBuffer);
		graphicsDevice.ShaderCollectionFactory.Release(shaders);
	}
}
