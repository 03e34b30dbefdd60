/*
 * Draws the directional-light pass with a pipeline supplied by the caller. The three-vertex draw
 * is wrapped between the deferred render state's Apply and Restore, so the deferred setup is
 * active during the draw and undone for whatever runs next.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene;

[ComVisible(false)]
public sealed class DirectionalRenderCommand : IGraphicsCommand
{
	private PipelineState pipelineState;

	private DefferedRenderState state;

	public string Name => "Directional Lights";

	public DirectionalRenderCommand(PipelineState pipelineState, DefferedRenderState state)
	{
		this.pipelineState = pipelineState;
		this.state = state;
	}

	public void Execute(Direct3D11GraphicsContext graphicsContext)
	{
		state.Apply(graphicsContext);
		graphicsContext.SetPipelineState(pipelineState);
		graphicsContext.DrawPoints(3, 0);
		state.Restore(graphicsContext);
	}
}
