/*
 * Records a solid-colour layer's settings and returns a render command that draws with them later.
 * SolidColor stores its arguments in fields and returns a command bound to Draw. Draw reads those
 * fields when the command runs, so it uses whatever the latest SolidColor call stored.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11 {
	[ServiceImporter]
	[ComVisible(false)]
	public class SolidColorLayer : IDisposable {
		private LayerRenderer.SolidColor drawer;
		private RenderState renderState;
		private Geometry geometry;
		private Matrix transform;
		private Color4 color;
		private bool enabled;
		private bool premultiply;
		public SolidColorLayer(Direct3D11GraphicsDevice graphicsDevice) {
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

			// One drawer is created per layer and reused by every Draw.
			this.drawer = new LayerRenderer.SolidColor(graphicsDevice);
		}

		[Metadata("flt.library.graphics.direct3d11.layers.solidcolor", "SolidColor", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor(RenderState renderState, Geometry geometry, Matrix transform, [Default(1.0f)] Color4 color, bool premultiply = false, bool enabled = true) {
			this.renderState = renderState;
			this.geometry = geometry;
			this.color = color;
			this.transform = transform;
			this.premultiply = premultiply;
			this.enabled = enabled;

			// Draw is passed as a delegate, so nothing is drawn here.
			return RenderLayerItem.Command("Solid Color", Draw);
		}

		private void Draw(RenderLayerContext layerContext) {
			// When disabled, nothing is drawn and the colour is left unchanged.
			if (!this.enabled) return;

			// Color4 is a struct, so premultiplying this copy changes only the drawn value, and
			// the stored colour stays intact across repeated draws.
			var color = this.color;
			if (this.premultiply) {
				// Example: (1, 0.5, 0.2, 0.5) becomes (0.5, 0.25, 0.1, 0.5); alpha itself is not
				// scaled.
				color.Red *= color.Alpha;
				color.Green *= color.Alpha;
				color.Blue *= color.Alpha;
			}

			this.drawer.Draw(layerContext, this.renderState, this.geometry, this.transform, color);
		}

		public void Dispose() {
			// Releases the drawer created in the constructor.
			Utilities.SafeDispose(ref this.drawer);
		}
	}
}
