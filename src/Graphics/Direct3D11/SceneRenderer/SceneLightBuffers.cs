/*
 * Keeps the scene's point, spot and directional lights in GPU structured buffers, plus a small
 * constant buffer with how many of each are valid, so lighting shaders can loop over them. The
 * constructor creates each buffer at a fixed capacity and takes one read view per light buffer,
 * and these same views are bound for the object's whole life. Attach binds the views and the count
 * buffer to a context. WriteFromCollector uploads the collector's current lists and counts. Detach
 * unbinds the views, and Dispose releases every buffer and view.
 */
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer;

[ComVisible(false)]
public class SceneLightBuffers : System.IDisposable
{
	/// <summary>
	/// The fields' order sets the constant buffer layout the shaders read: directional, then point,
	/// then spot. This differs from the point, spot, directional order used for the structured
	/// buffers, so the two orders must not be confused when editing.
	/// </summary>
	private struct LightBufferData
	{
		public uint directionalLightCount;

		public uint pointLightCount;

		public uint spotLightCount;
	}

	/// <summary>
	/// Each holds up to the constructor's maxLightPerType entries of its light struct.
	/// </summary>
	private DynamicStructuredBuffer pointLightsBuffer;

	private DynamicStructuredBuffer spotLightsBuffer;

	private DynamicStructuredBuffer directionalLightsBuffer;

	private StructuredBufferReadView pointLightsBufferView;

	private StructuredBufferReadView spotLightsBufferView;

	private StructuredBufferReadView directionalLightsBufferView;

	private DynamicConstantBuffer lightCountBuffer;

	/// <summary>
	/// Each light type gets a fixed capacity, 512 by default. The collectors must not exceed it
	/// when writing.
	/// </summary>
	public SceneLightBuffers(Direct3D11GraphicsDevice graphicsDevice, int maxLightPerType = 512)
	{
		pointLightsBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<PointLight>(maxLightPerType);
		spotLightsBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<SpotLight>(maxLightPerType);
		directionalLightsBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<DirectionalLight>(maxLightPerType);
		// The read views are taken once here, so Attach and Detach never have to create or release
		// views per frame.
		pointLightsBufferView = pointLightsBuffer.AcquireReadView();
		spotLightsBufferView = spotLightsBuffer.AcquireReadView();
		directionalLightsBufferView = directionalLightsBuffer.AcquireReadView();
		lightCountBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<LightBufferData>();
	}

	public void Attach(Direct3D11GraphicsContext graphicsContext)
	{
		// Register slots 82, 83 and 84, and constant buffer 10, are a fixed contract with the
		// lighting shaders.
		graphicsContext.ResourceBindings.AttachBufferReadView(pointLightsBufferView, ConstantSlots.PointLightBufferSlot, ResourceBindingStageFlags.All);
		graphicsContext.ResourceBindings.AttachBufferReadView(spotLightsBufferView, ConstantSlots.SpotLightBufferSlot, ResourceBindingStageFlags.All);
		graphicsContext.ResourceBindings.AttachBufferReadView(directionalLightsBufferView, ConstantSlots.DirectionalLightBufferSlot, ResourceBindingStageFlags.All);
		graphicsContext.ResourceBindings.AttachConstantBuffer(lightCountBuffer, ConstantSlots.LightInfoConstantBufferSlot, ResourceBindingStageFlags.All);
	}

	public void WriteFromCollector(Direct3D11GraphicsContext graphicsContext, LightCollector lightCollector)
	{
		// Only the first Count elements of each collector's InternalArray are passed, since that
		// array can be larger than the list. For example, 3 point lights in an array of 8 upload 3
		// entries.
		graphicsContext.WriteStructuredBuffer(pointLightsBuffer, lightCollector.PointLights.InternalArray, lightCollector.PointLights.Count);
		graphicsContext.WriteStructuredBuffer(spotLightsBuffer, lightCollector.SpotLights.InternalArray, lightCollector.SpotLights.Count);
		graphicsContext.WriteStructuredBuffer(directionalLightsBuffer, lightCollector.DirectionalLights.InternalArray, lightCollector.DirectionalLights.Count);
		// Counts tell the shaders how many entries are valid, since the buffers keep their full
		// capacity.
		LightBufferData data = default(LightBufferData);
		// The counts are cast from int to uint; a non-negative Count keeps its value.
		data.directionalLightCount = (uint)lightCollector.DirectionalLights.Count;
		data.pointLightCount = (uint)lightCollector.PointLights.Count;
		data.spotLightCount = (uint)lightCollector.SpotLights.Count;
		graphicsContext.WriteConstantBuffer(lightCountBuffer, ref data);
	}

	public void Detach(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.ResourceBindings.DetachResourceReadView(ConstantSlots.PointLightBufferSlot, ResourceBindingStageFlags.All);
		graphicsContext.ResourceBindings.DetachResourceReadView(ConstantSlots.SpotLightBufferSlot, ResourceBindingStageFlags.All);
		// The count constant buffer is left attached; only the read views are unbound.
		graphicsContext.ResourceBindings.DetachResourceReadView(ConstantSlots.DirectionalLightBufferSlot, ResourceBindingStageFlags.All);
	}

	public void Dispose()
	{
		// All seven resources go through SafeDispose, passed by ref: the three light buffers,
		// their three read views and the count buffer.
		SeldaVik.Core.Utilities.SafeDispose(ref pointLightsBuffer);
		SeldaVik.Core.Utilities.SafeDispose(ref spotLightsBuffer);
		SeldaVik.Core.Utilities.SafeDispose(ref directionalLightsBuffer);
		SeldaVik.Core.Utilities.SafeDispose(ref pointLightsBufferView);
		SeldaVik.Core.Utilities.SafeDispose(ref spotLightsBufferView);
		SeldaVik.Core.Utilities.SafeDispose(ref directionalLightsBufferView);
		SeldaVik.Core.Utilities.SafeDispose(ref lightCountBuffer);
	}
}
