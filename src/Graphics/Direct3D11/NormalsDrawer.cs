/*
 * Draws the normals of geometry with pipeline states taken from a NormalsShaders collection,
 * chosen by the NormalSpace and NormalizeZeroOne fields. Each draw sets the pipeline state once.
 * It then attaches each geometry with the returned binding context, and only if that succeeds does
 * it set that geometry's world matrix and draw it.
 */
namespace SeldaVik.Graphics.Direct3D11
{
	using System;
	using SceneRenderer;
	using SeldaVik.Core;
	using SeldaVik.Core.Collections;
	using SeldaVik.Graphics.Direct3D11.LayerRenderer;
	using SharpDX;
	using SharpDX.Direct3D11;

	using SeldaVik.Core.Graphics;

	public class NormalsDrawer
	{
		Direct3D11GraphicsDevice graphicsDevice;
		NormalsShaders normalsShaders;
		public NormalSpace NormalSpace;
		public bool NormalizeZeroOne = true;

		public NormalsDrawer(Direct3D11GraphicsDevice graphicsDevice, NormalsShaders normalsShaders)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			this.normalsShaders = normalsShaders;
		}

		public void Draw(RenderLayerContext layerContext, Geometry geometry, ref Matrix worldMatrix)
		{
			if (geometry == null) return;
			var graphicsContext = layerContext.GraphicsContext;
			GeometryBindingContext bindingContext;
			graphicsContext.SetPipelineState(normalsShaders.GetPipelineState(NormalSpace, NormalizeZeroOne, out bindingContext));
			// Geometry that cannot be bound with this binding context is skipped without error,
			// and the world matrix is left untouched.
			if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
			{
				layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref worldMatrix);
				geometry.Draw(graphicsContext);
			}
		}
		public void DrawArray(RenderLayerContext layerContext, Spread<Geometry> geometry, Spread<Matrix> transforms, bool flat)
		{
			// The loop runs for the count that SpreadMax returns for both spreads, and it indexes
			// geometry and transforms with the same i.
			int itemcount = SpreadUtilities.SpreadMax(geometry, transforms);
			var graphicsContext = layerContext.GraphicsContext;
			GeometryBindingContext bindingContext;
			// flat picks the _Flat variant; in either case one pipeline state and one binding
			// context serve every item in the loop.
			graphicsContext.SetPipelineState(flat ?
				normalsShaders.GetPipelineState_Flat(NormalSpace, NormalizeZeroOne, out bindingContext)
				:
				normalsShaders.GetPipelineState(NormalSpace, NormalizeZeroOne, out bindingContext)
			);
			for (int i = 0; i < itemcount; i++)
			{
				if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext))
				{
					layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref transforms.GetSliceRef(i));
					geometry[i].Draw(graphicsContext);
				}
			}
		}
	}
}
