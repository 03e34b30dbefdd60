/*
 * Pairs a vertex shader and a pixel shader, both described by attributes that point at the same
 * effect file, and exposes them as one vertex-plus-pixel pipeline and as the vertex shader's
 * geometry binding context. No code in this class assigns vs or ps, so GetPipeline and Context
 * rely on them being set beforehand.
 */
using SeldaVik.Core.Graphics;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11;

/// <summary>
/// Volume shaders
/// </summary>
[ShaderCollection("Density to volume", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
[ComVisible(false)]
public class DensityVolumeShaders : IDisposable
{
	protected Direct3D11GraphicsDevice graphicsDevice;

	[ShaderDescriptor("/fx/scene/misc/RaytraceDensityVolume.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
	protected VertexShaderWithBindingContext vs;

	[ShaderDescriptor("/fx/scene/misc/RaytraceDensityVolume.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
	protected PixelShaderResource ps;

	public GeometryBindingContext Context => vs.BindingContext;

	/// <summary>
	/// Releases graphics resources
	/// </summary>
	public void Dispose()
	{
		SeldaVik.Core.Utilities.SafeDispose(ref vs);
		SeldaVik.Core.Utilities.SafeDispose(ref ps);
	}

	public PipelineState GetPipeline()
	{
		return PipelineState.VSPS(vs.VertexShader, ps);
	}
}
