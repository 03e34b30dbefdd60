using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	/// <summary>
	/// Helper that turns a position buffer of point primitives, vector structured buffer or vertex buffer into a cell based linked list. The cells vary in size, depending on the linked lists total end nodes and are stored in top to bottom manner. Works great when you want to find close points and need to render bill boarded geometry at each point.
	/// </summary>
	[ServiceImporter]
	[ComVisible(false)]
	public class BuildLinkedListBuffer
		: IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		LinkedList3dBuilder builder;
		LinkedListShaders shaders;
		
		public BuildLinkedListBuffer(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LinkedListShaders>(SchaderCollectionStorage.Default);
		}
		
		public void Dispose()
		{
			// Shaders are released back to the factory rather than disposed, since the collection
			// is obtained through it.
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			Utilities.SafeDispose(ref this.builder);
		}
		
		[Metadata("flt.library.graphics.direct3d11.buffer.linkedlist",
			"LinkedList", "Buffer",
			SubCategory = "Direct3D11",
			Author= "daldetro",
			Help = "")]
		[Operator(false)]
		public LinkedList3dBuilder This(
			StructuredBufferReadView positionBufferView, 
			Matrix transform, 
			[Default(16)] int cellCount)
		{
			if (positionBufferView == null) return null;
			// Only a stride of 12 bytes is accepted, which fits three 32-bit floats per element;
			// any other layout yields no builder rather than a wrong read.
			if (positionBufferView.Stride != 12) return null;
			
			// The builder is sized by cell count at construction, so a changed count forces a
			// rebuild; an unchanged count reuses the existing builder and its buffers.
			if (builder != null)
				if (builder.CellCount != cellCount)
				{
					builder.Dispose();
					builder = null;
				}
			
			if (builder == null)
			{
				builder = new LinkedList3dBuilder(graphicsDevice, shaders, cellCount);
			}
			
			// The element count comes from the view itself, so every position in the buffer is
			// linked on each call.
			builder.Apply(
				graphicsDevice.GraphicsContext, 
				positionBufferView, 
				transform, 
				positionBufferView.ElementCount);
			
			// The same builder instance is returned each frame until the cell count changes, so
			// callers must not dispose it.
			return builder;
		}
	}
}
