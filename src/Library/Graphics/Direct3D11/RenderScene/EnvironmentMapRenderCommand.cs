/*
 * Draws the environment-map lighting pass on top of the deferred state. Its binding table holds
 * two pixel-stage textures, the environment map and then an optional irradiance map, plus a
 * linear-clamp sampler. SetResources fills the textures and records whether irradiance is present,
 * and Execute picks the matching pipeline variant from the light shaders each time it runs.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene;

[ComVisible(false)]
public sealed class EnvironmentMapRenderCommand : IGraphicsCommand, System.IDisposable
{
	private DefferedLightsShaders lightShaders;

	private ResourceBindingTable resourceTable;

	private DefferedRenderState defferedState;

	private bool irradiance_enabled;

	public string Name => "Environment Map";

	public EnvironmentMapRenderCommand(Direct3D11GraphicsDevice graphicsDevice, DefferedLightsShaders lightShaders, DefferedRenderState defferedState)
	{
		this.lightShaders = lightShaders;
		this.defferedState = defferedState;
		resourceTable = new ResourceBindingTableBuilder().AddShaderResourcesEntry(SceneSlots.EnvironmentMapTextureSlot, 2, ResourceBindingStageFlags.Pixel).AddSamplerEntry(SceneSlots.EnvironmentMapSamplerSlot, 1, ResourceBindingStageFlags.Pixel).Build();
		resourceTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer);
	}

	public void SetResources(Texture2dReadView environment, Texture2dReadView irradiance)
	{
		// Reset on every call, so passing a null irradiance switches the next Execute to the
		// variant without irradiance.
		irradiance_enabled = false;
		resourceTable.SetShaderResource(0, 0, environment.View.NativePointer);
		if (irradiance != null)
		{
			resourceTable.SetShaderResource(0, 1, irradiance.View.NativePointer);
			irradiance_enabled = true;
		}
	}

	public void Execute(Direct3D11GraphicsContext graphicsContext)
	{
		defferedState.Apply(graphicsContext);
		graphicsContext.ResourceBindings.AttachTable(ref resourceTable);
		graphicsContext.SetPipelineState(lightShaders.Environment(irradiance_enabled));
		graphicsContext.DrawPoints(3, 0);
		graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
		defferedState.Restore(graphicsContext);
	}

	/// <summary>
	/// Only the binding table is owned here; the light shaders and deferred state are passed in and
	/// left to whoever created them.
	/// </summary>
	public void Dispose()
	{
		resourceTable.Dispose();
	}
}
