/*
 * Copies a texture through a fixed blit pipeline. The constructor builds a binding table with one
 * pixel-stage shader resource and one point-clamp sampler, and SetResources plugs the input
 * texture's view into that table. Execute binds the table and the given render state, draws, then
 * unbinds them in reverse order.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene;

[ComVisible(false)]
public sealed class BlitUnlitRenderCommand : IGraphicsCommand, System.IDisposable
{
	private readonly Direct3D11GraphicsDevice graphicsDevice;

	private PipelineState pipelineState;

	private ResourceBindingTable resourceTable;

	private RenderState renderState;

	private BlitShaders blitShaders;

	public string Name => "Blit Unlit Pixels";

	public BlitUnlitRenderCommand(Direct3D11GraphicsDevice graphicsDevice, RenderState renderState)
	{
		this.renderState = renderState;
		this.graphicsDevice = graphicsDevice;
		resourceTable = new ResourceBindingTableBuilder().AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel).AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel).Build();
		blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection((() => new BlitShaders(graphicsDevice)));
		pipelineState = blitShaders.BlitTexture();
		resourceTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp).NativePointer);
	}

	/// <summary>
	/// Only the native view pointer is stored, so the texture has to stay alive until Execute has
	/// run.
	/// </summary>
	public void SetResources(Texture2dReadView inputTexture)
	{
		resourceTable.SetShaderResource(0, 0, inputTexture.View.NativePointer);
	}

	public void Execute(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.ResourceBindings.AttachTable(ref resourceTable);
		graphicsContext.PushState(renderState);
		graphicsContext.SetPipelineState(pipelineState);
		graphicsContext.DrawPoints(3, 0);
		// Detaching the table and popping the state afterwards leaves later commands with the
		// bindings and state that were active before this one.
		graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
		graphicsContext.PopState();
	}

	public void Dispose()
	{
		graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
		resourceTable.Dispose();
	}
}
