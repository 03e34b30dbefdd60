/*
 * Runs a light pass whose pipeline state is supplied by the caller. Execute sets that pipeline and
 * issues a three-vertex draw without binding any resources or render state of its own, so anything
 * it needs must already be bound.
 */
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene;

[ComVisible(false)]
public sealed class DefaultLightRenderCommand : IGraphicsCommand, System.IDisposable
{
	private string name;

	private PipelineState pipelineState;

	public string Name => name;

	public DefaultLightRenderCommand(string name, Direct3D11GraphicsDevice graphicsDevice, PipelineState pipelineState)
	{
		this.name = name;
		this.pipelineState = pipelineState;
	}

	public void Execute(Direct3D11GraphicsContext graphicsContext)
	{
		graphicsContext.SetPipelineState(pipelineState);
		graphicsContext.DrawPoints(3, 0);
	}

	public void Dispose()
	{
	}
}
