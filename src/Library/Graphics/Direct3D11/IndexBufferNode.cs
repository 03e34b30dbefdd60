/*
 * Uploads a spread of ints as an immutable index buffer and wraps it in a Geometry that has no
 * vertex buffer and an empty vertex layout. Each Create replaces the previous buffer and geometry
 * through Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class IndexBufferNode : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		ImmutableIndexBuffer indexBuffer;
		Geometry geoemtry;
		
		public IndexBufferNode(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffers.indexbuffer", "IndexBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[FlowControl("Apply", true)]
		public Geometry Create(
			Spread<int> data)
		{
			Dispose();
			
			// An empty spread creates nothing, and because Dispose sets geoemtry to null, the call
			// then returns null.
			if (data.SliceCount > 0) {
				this.indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(data.Buffer, data.SliceCount);
				var layout = GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array);
				var layoutIndex = graphicsDevice.GeometryBindingCache.GetBindingId(layout);
				// Triangle-list topology reads the indices three at a time, so six indices
				// describe two triangles. The vertex buffer argument is null.
				this.geoemtry = new Geometry(PrimitiveTopology.TriangleList, layout, layoutIndex, indexBuffer, null);
			}
			
			return this.geoemtry;
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref indexBuffer);
			this.geoemtry = null;
		}
	}
}
