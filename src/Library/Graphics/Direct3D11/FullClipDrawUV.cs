/*
 * Draws a spread of geometries with a texture-coordinate transform, clip ranges and alpha, as a
 * render-layer command. The constructor builds two pipeline states from one shader collection and
 * creates two dynamic constant buffers. SolidColor only stores its inputs in fields and returns a
 * command that wraps Draw, so Draw later reads whatever the most recent call stored. For each
 * element, Draw uploads the transposed texture matrix to the vertex stage and the clip values and
 * alpha to the pixel stage, then draws. Dispose releases the shader collection and both buffers.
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
	public class FullClipDrawUV : IDisposable {
		/// <summary>
		/// Pixel-stage data is uploaded as raw bytes in declaration order: four Vector2 fields of 8
		/// bytes each plus one float make 36 bytes. Reordering the fields changes what the shader
		/// reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct cbData {
			public Vector2 clipX;
			public Vector2 clipY;

			public Vector2 clipScreenX;
			public Vector2 clipScreenY;

			public float alpha;
		}
		private Direct3D11GraphicsDevice graphicsDevice;
		private GeometryBindingContext bindingContext;
		private PipelineState pipelineObject;
		private PipelineState pipelineScreen;
		private TexcoordShaders uvShaders;

		private DynamicConstantBuffer texTransformBuffer;
		private DynamicConstantBuffer clipBuffer;

		public FullClipDrawUV(Direct3D11GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;

			this.uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);

			this.pipelineObject = uvShaders.GetDrawUvFullClipObjectPipelineState(out this.bindingContext);
			this.pipelineScreen = uvShaders.GetDrawUvFullClipScreenObjectPipelineState(out this.bindingContext);

			// One buffer holds a single Matrix for the vertex stage, and the other is sized from
			// cbData for the pixel stage.
			this.texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
			this.clipBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

		}

		[Metadata("flt.library.graphics.direct3d11.layers.drawuvslicefull", "ClipUV", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor(RenderState renderState, Spread<Geometry> geometry, Spread<Matrix> transform, Spread<Matrix> textureTransform,
			bool screenSpace, 
			[Default(new float[] { 0, 1 })] Spread<Vector2> clipValuesX,
			[Default(new float[] { 0, 1 })] Spread<Vector2> clipValuesY, 
			[Default(new float[] { 0, 1 })] Spread<Vector2> clipValuesScreenX,
			[Default(new float[] { 0, 1 })] Spread<Vector2> clipValuesScreenY,
			[Default(1.0f)] Spread<float> alpha) {
			// The inputs are kept in fields because the returned command runs Draw later, and a
			// later call replaces them for that command as well.
			this.renderState = renderState;
			this.geometry = geometry;
			this.transform = transform;
			this.textureTransform = textureTransform;
			this.clipValuesX = clipValuesX;
			this.clipValuesY = clipValuesY;
			this.clipValuesScreenX = clipValuesScreenX;
			this.clipValuesScreenY = clipValuesScreenY;
			this.screenSpace = screenSpace;
			this.alpha = alpha;

			return RenderLayerItem.Command("Draw Clip UV", Draw);
		}

		RenderState renderState;
		Spread<Geometry> geometry;
		Spread<Matrix> transform;
		Spread<Matrix> textureTransform;
		bool screenSpace;
		Spread<Vector2> clipValuesX;
		Spread<Vector2> clipValuesY;
		Spread<Vector2> clipValuesScreenX;
		Spread<Vector2> clipValuesScreenY;
		Spread<float> alpha;
		private void Draw(RenderLayerContext layerContext) {
			if (this.geometry != null && this.transform != null && this.textureTransform != null) {
				// The loop count comes from SpreadMax over the geometry, matrix and clip spreads.
				// Alpha is indexed with the same i.
				int count = SpreadUtilities.SpreadMax(this.geometry, this.transform, this.textureTransform, this.clipValuesX, this.clipValuesY, this.clipValuesScreenX, this.clipValuesScreenY);

				Direct3D11GraphicsContext context = layerContext.GraphicsContext;

				context.SetPipelineState(screenSpace ? this.pipelineScreen : this.pipelineObject);

				// Both buffers use slot 0 but are bound to different stages, vertex and pixel, so
				// they do not collide.
				context.ResourceBindings.AttachConstantBuffer(this.texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
				context.ResourceBindings.AttachConstantBuffer(this.clipBuffer, 0, ResourceBindingStageFlags.Pixel);

				// PushState here and PopState after the loop use the same null test, which keeps
				// the state stack balanced.
				if (this.renderState != null) context.PushState(this.renderState);

				// A single cbData is reused, and all five of its fields are rewritten before each
				// upload.
				cbData cb = new cbData();
				for (int i = 0; i < count; i++) {
					// An element whose geometry fails to attach is skipped with no buffer writes
					// and no draw.
					if (context.TryAttachGeometry(this.geometry[i], this.bindingContext)) {
						Matrix textureTransform = this.textureTransform[i];
						// The matrix is transposed before upload so the row-major SharpDX matrix
						// matches HLSL's default column-major constant-buffer packing.
						textureTransform.Transpose();

						context.WriteConstantBuffer<Matrix>(this.texTransformBuffer, ref textureTransform);
                        {
                            var worldTransform = this.transform[i];
                            layerContext.SetWorldMatrix(context, ref worldTransform);
                        }

						// Per-element alpha is scaled by the layer opacity; for example, 0.5 at
						// opacity 0.8 uploads 0.4.
						cb.alpha = this.alpha[i] * layerContext.Opacity;
						cb.clipScreenX = clipValuesScreenX[i];
						cb.clipScreenY = clipValuesScreenY[i];
						cb.clipX = clipValuesX[i];
						cb.clipY = clipValuesY[i];
						context.WriteConstantBuffer<cbData>(this.clipBuffer, ref cb);

						this.geometry[i].Draw(context);
					}
				}

				if (this.renderState != null) context.PopState();
			}
		}

		public void Dispose() {
			this.graphicsDevice.ShaderCollectionFactory.Release(this.uvShaders);

			Utilities.SafeDispose(ref this.texTransformBuffer);
			Utilities.SafeDispose(ref this.clipBuffer);
		}
	}
}
