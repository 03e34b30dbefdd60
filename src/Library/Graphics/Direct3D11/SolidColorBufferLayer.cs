/*
 * Draws a single geometry many times in one instanced call, with per-instance transforms and
 * colours read from two structured buffers. The constructor creates the shader collection, a
 * pipeline state and an Int4 constant buffer. SolidColor stores its inputs and returns a command
 * wrapping Draw. Draw writes both buffer lengths to the constant buffer, attaches the geometry,
 * binds both read views to the vertex stage, and picks the instance count from InstanceMode.
 * Dispose frees the constant buffer and releases the shaders.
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
	public class SolidColorBufferLayer : IDisposable {
		/// <summary>
		/// The mode decides how many instances are drawn: the larger buffer length, the transform
		/// length, the colour length, or the instanceCount supplied by the caller.
		/// </summary>
		public enum InstanceMode : int { MaximumSize = 0, TransformBuffer = 1, ColorBuffer = 2, Manual = 3 }

		private Direct3D11GraphicsDevice graphicsDevice;
		private GeometryBindingContext bindingContext;
		private SolidColorBufferShaders shaders;
		private PipelineState pipelineModulo;
		private DynamicConstantBuffer elementCountBuffers;
		private RenderState renderState;
		private Geometry geometry;
		private InstanceMode instanceMode;
		private int instanceCount;
		private StructuredBufferReadView transformView;
		private StructuredBufferReadView colorView;
		private int[] elements = new int[2];

		public SolidColorBufferLayer(Direct3D11GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;

			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SolidColorBufferShaders>(SchaderCollectionStorage.Default);

			this.pipelineModulo = shaders.GetPipelineState(out this.bindingContext);
			
			// This buffer carries the element counts of the two structured buffers to the vertex
			// shader.
			this.elementCountBuffers = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Int4>();
		}

		[Metadata("flt.library.graphics.direct3d11.layers.solidcolorinstanced", "SolidColorInstanced", "RenderLayers", SubCategory = "Drawing", Author = "daldetro", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor(RenderState renderState, Geometry geometry, InstanceMode instanceMode, int instanceCount, StructuredBufferReadView transformView, StructuredBufferReadView colorView) {
			this.renderState = renderState;
			this.geometry = geometry;
			this.instanceMode = instanceMode;
			this.instanceCount = instanceCount;
			this.transformView = transformView;
			this.colorView = colorView;

			return RenderLayerItem.Command("Solid Color Instanced", Draw);
		}

		private void Draw(RenderLayerContext layerContext) {
			// Nothing is drawn unless the geometry and both views are set.
			if (geometry != null && this.transformView != null && this.colorView != null) {
				Direct3D11GraphicsContext context = layerContext.GraphicsContext;

				// write counts to cbuffer
				Int4 elements = new Int4();
				// X holds the transform count and Y the colour count, while Z and W stay 0. The
				// write happens before the attach check, so it occurs even when attaching fails.
				elements.X = this.transformView.ElementCount;
				elements.Y = this.colorView.ElementCount;
				context.WriteConstantBuffer<Int4>(elementCountBuffers, ref elements);

				if (context.TryAttachGeometry(this.geometry, this.bindingContext)) {
					// The state is pushed only after the attach succeeds, and the PopState below
					// sits inside the same branch, so pushes and pops stay paired.
					if (this.renderState != null)  context.PushState(this.renderState);

					context.SetPipelineState(this.pipelineModulo);
					
					// The constant buffer is bound to slot 1, and the two views are bound to
					// vertex slots 0 and 1.
					context.ResourceBindings.AttachConstantBuffer(this.elementCountBuffers, 1, ResourceBindingStageFlags.Vertex);
					context.ResourceBindings.AttachBufferReadView(this.transformView, 0, ResourceBindingStageFlags.Vertex);
					context.ResourceBindings.AttachBufferReadView(this.colorView, 1, ResourceBindingStageFlags.Vertex);

					// Manual has no case in the switch, so the count stays at instanceCount. For
					// example, with 10 transforms and 4 colours, TransformBuffer gives 10 and
					// ColorBuffer gives 4.
					int count = this.instanceCount;
					switch (this.instanceMode) {
					case InstanceMode.MaximumSize:
						// MaximumSize takes SpreadMax of the two element counts.
						count = SpreadUtilities.SpreadMax(this.colorView.ElementCount, this.transformView.ElementCount);
						break;
					case InstanceMode.TransformBuffer:
						count = this.transformView.ElementCount;
						break;
					case InstanceMode.ColorBuffer:
						count = this.colorView.ElementCount;
						break;
					}

					this.geometry.DrawInstanced(context, count);

					if (this.renderState != null)  context.PopState();
				}
			}
		}

		/// <summary>
		/// The constant buffer is disposed first, then the shader collection is returned to the
		/// factory.
		/// </summary>
		public void Dispose() {
			Utilities.SafeDispose(ref this.elementCountBuffers);
			this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
		}
	}
}
