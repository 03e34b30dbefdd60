/*
 * Draws geometry through one of four pipelines, picked by the y and screenSpace flags, and gives
 * each item a texture transform, clip values and an alpha. The constructor builds the pipelines
 * and two dynamic constant buffers. SolidColor only stores its inputs and returns a command, and
 * the Draw callback does the drawing later. Draw binds both buffers once, then for each item
 * writes the transposed texture matrix, the world matrix and the clip data before drawing.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11 {
	[ServiceImporter]
	[ComVisible(false)]
	public class TextureCoordsClipLayerArray : IDisposable {
		private Direct3D11GraphicsDevice graphicsDevice;
		private GeometryBindingContext bindingContext;
		private PipelineState pipelinex;
		private PipelineState pipeliney;
		private PipelineState pipelinescreenx;
		private PipelineState pipelinescreeny;
		private TexcoordShaders uvShaders;

		private DynamicConstantBuffer texTransformBuffer;
		private DynamicConstantBuffer clipBuffer;

		public TextureCoordsClipLayerArray(Direct3D11GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;

			this.uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);

			// All four calls write the same bindingContext field, so the value kept is the one
			// from GetScreenSliceY, and Draw uses it with every pipeline.
			this.pipelinex = uvShaders.GetUVSliceX(out this.bindingContext);
			this.pipeliney = uvShaders.GetUVSliceY(out this.bindingContext);

			this.pipelinescreenx = uvShaders.GetScreenSliceX(out this.bindingContext);
			this.pipelinescreeny = uvShaders.GetScreenSliceY(out this.bindingContext);

			this.texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
			// Vector3 packs the clip range into X,Y and the final alpha into Z.
			this.clipBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();

		}

		[Metadata("flt.library.graphics.direct3d11.layers.drawuvslice", "DrawUVSlice", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor(RenderState renderState, Spread<Geometry> geometry, Spread<Matrix> transform, Spread<Matrix> textureTransform, 
			Spread<Vector2> clipValues, bool y, bool screenSpace, [Default(1.0f)] Spread<float> alpha) {
			this.renderState = renderState;
			this.geometry = geometry;
			this.transform = transform;
			this.textureTransform = textureTransform;
			this.clipValues = clipValues;
			this.y = y;
			this.screenSpace = screenSpace;
			this.alpha = alpha;
		
			// Nothing is drawn here; Draw runs when the command executes and reads the fields as
			// they are at that time.
			return RenderLayerItem.Command("Draw UV Slice", Draw);
		}

		RenderState renderState;
		Spread<Geometry> geometry;
		Spread<Matrix> transform;
		Spread<Matrix> textureTransform;
		bool y;
		bool screenSpace;
		Spread<Vector2> clipValues;
		Spread<float> alpha;
		private void Draw(RenderLayerContext layerContext) {
			// Only these three spreads are checked for null; if any of them is null, the layer
			// draws nothing.
			if (this.geometry != null && this.transform != null && this.textureTransform != null) {
				// The alpha spread is not part of the count; it is indexed with the count from the
				// other spreads.
				int count = SpreadUtilities.SpreadMax(this.geometry, this.transform, this.textureTransform, this.clipValues);

				Direct3D11GraphicsContext context = layerContext.GraphicsContext;

				// In screen space, y picks the screen Y pipeline; in object space it picks the Y
				// pipeline.
				if (screenSpace) 
					context.SetPipelineState(y ? this.pipelinescreeny : this.pipelinescreenx);
				else
					context.SetPipelineState(y ? this.pipeliney : this.pipelinex);

				// Both buffers use slot 0, but in different stages (vertex and pixel), so one
				// binding does not replace the other.
				context.ResourceBindings.AttachConstantBuffer(this.texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
				context.ResourceBindings.AttachConstantBuffer(this.clipBuffer, 0, ResourceBindingStageFlags.Pixel);

				// State is pushed after pipeline and buffers are bound, and popped once after the
				// loop.
				if (this.renderState != null) context.PushState(this.renderState);

				for (int i = 0; i < count; i++) {
					// Items whose geometry cannot be attached to the binding context are skipped,
					// and nothing is written for them.
					if (context.TryAttachGeometry(this.geometry[i], this.bindingContext)) {
						Matrix textureTransform = this.textureTransform[i];
						// The transpose is applied to a local copy, so the entry in the spread is
						// left unchanged.
						textureTransform.Transpose();

						context.WriteConstantBuffer<Matrix>(this.texTransformBuffer, ref textureTransform);
                        {
                            var worldTransform = this.transform[i];
                            layerContext.SetWorldMatrix(context, ref worldTransform);
                        }

						// Item alpha is multiplied by layer opacity; for example alpha 0.8 at
						// opacity 0.5 writes 0.4.
						Vector3 slice = new Vector3(this.clipValues[i], this.alpha[i] * layerContext.Opacity);
						context.WriteConstantBuffer<Vector3>(this.clipBuffer, ref slice);

						this.geometry[i].Draw(context);
					}
				}

				// This pop pairs with the push above under the same null check, which keeps the
				// state stack balanced.
				if (this.renderState != null) context.PopState();
			}
		}

		public void Dispose() {
			// Shaders go back to the factory before the constant buffers are disposed.
			this.graphicsDevice.ShaderCollectionFactory.Release(this.uvShaders);

			Utilities.SafeDispose(ref this.texTransformBuffer);
			Utilities.SafeDispose(ref this.clipBuffer);
		}
	}
}
