/*
 * Draws the spot-light pass. Execute applies the shared deferred render state, sets the pipeline
 * given at construction, issues a three-vertex draw and restores the state, so nothing it changes
 * carries over to later commands.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene;

[ComVisible(false)]
public sealed class SpotLightRenderCommand : IGraphicsCommand
{
	private PipelineState pipelineState;

	private DefferedRenderState state;

	public string Name => "Spot Lights";

	public SpotLightRenderCommand(PipelineState pipelineState, DefferedRenderState state)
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
