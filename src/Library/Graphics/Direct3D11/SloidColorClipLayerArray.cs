/*
 * Draws a spread of geometries, giving each one a colour and a clip range that is applied along
 * either the X or the Y texture axis. The constructor takes two pipeline states from one shader
 * collection and creates a matrix buffer and a colour-and-clip buffer. SolidColor stores its
 * inputs in fields and returns a command wrapping Draw. For each attached geometry, Draw writes
 * the transposed texture matrix and the colour and clip values, then issues the draw. Dispose
 * frees both buffers and releases the shader collection.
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
	public class SloidColorClipLayerArray : IDisposable {
		/// <summary>
		/// The struct is written byte for byte in field order: a 16-byte Color4 followed by an
		/// 8-byte Vector2 gives 24 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct cb {
			public Color4 color;
			public Vector2 clip;

		}
		private Direct3D11GraphicsDevice graphicsDevice;
		private GeometryBindingContext bindingContext;
		private PipelineState pipelinex;
		private PipelineState pipeliney;
		private TexcoordShaders uvShaders;

		private DynamicConstantBuffer texTransformBuffer;
		private DynamicConstantBuffer clipBuffer;

		public SloidColorClipLayerArray(Direct3D11GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;

			this.uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);

			// The two pipelines differ only in which clip axis they apply, and the y flag passed
			// to SolidColor selects between them.
			this.pipelinex = uvShaders.GetColorSliceX(out this.bindingContext);
			this.pipeliney = uvShaders.GetColorSliceY(out this.bindingContext);

			this.texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
			this.clipBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cb>();

		}

		[Metadata("flt.library.graphics.direct3d11.layers.solidcolorslice", "SolidColorSlice", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor(RenderState renderState, Spread<Geometry> geometry, Spread<Matrix> transform, Spread<Matrix> textureTransform, Spread<Color4> color,
			Spread<Vector2> clipValues, bool y) {
			// These fields outlive this call because Draw runs later from the returned command.
			this.renderState = renderState;
			this.geometry = geometry;
			this.transform = transform;
			this.textureTransform = textureTransform;
			this.clipValues = clipValues;
			this.y = y;
			this.color = color;

			return RenderLayerItem.Command("Solid Color Slice", Draw);
		}

		RenderState renderState;
		Spread<Geometry> geometry;
		Spread<Matrix> transform;
		Spread<Matrix> textureTransform;
		bool y;
		Spread<Vector2> clipValues;
		Spread<Color4> color;
		private void Draw(RenderLayerContext layerContext) {
			if (this.geometry != null && this.transform != null && this.textureTransform != null) {
				// The count takes in the geometry, matrices and clipValues; color is read with the
				// same index i.
				int count = SpreadUtilities.SpreadMax(this.geometry, this.transform, this.textureTransform, this.clipValues);

				Direct3D11GraphicsContext context = layerContext.GraphicsContext;

				// The axis pipeline is chosen once per Draw, so every element in the spread is
				// clipped along the same axis.
				context.SetPipelineState(y ? this.pipeliney : this.pipelinex);
				context.ResourceBindings.AttachConstantBuffer(this.texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
				context.ResourceBindings.AttachConstantBuffer(this.clipBuffer, 0, ResourceBindingStageFlags.Pixel);

				// The matching PopState after the loop uses the same null test.
				if (this.renderState != null) context.PushState(this.renderState);

				cb slice = new cb();
				for (int i = 0; i < count; i++) {
					// Geometry that fails to attach is skipped, leaving both buffers holding the
					// previous element's data.
					if (context.TryAttachGeometry(this.geometry[i], this.bindingContext)) {
						Matrix textureTransform = this.textureTransform[i];
						// The matrix is transposed so the shader's column-major packing receives
						// the matrix in the layout it expects.
						textureTransform.Transpose();

						context.WriteConstantBuffer<Matrix>(this.texTransformBuffer, ref textureTransform);
                        {
                            var worldTransform = this.transform[i];
                            layerContext.SetWorldMatrix(context, ref worldTransform);
                        }

						// The one struct is reused, and both of its fields are overwritten before
						// every upload.
						slice.clip = this.clipValues[i];
						slice.color = this.color[i];
						context.WriteConstantBuffer<cb>(this.clipBuffer, ref slice);

						this.geometry[i].Draw(context);
					}
				}

				if (this.renderState != null) context.PopState();
			}
		}

		public void Dispose() {
			Utilities.SafeDispose(ref this.texTransformBuffer);
			Utilities.SafeDispose(ref this.clipBuffer);

			this.graphicsDevice.ShaderCollectionFactory.Release(this.uvShaders);
		}
	}
}
