/*
 * Sorts the elements of a buffer of three-float positions by depth in camera view space and
 * returns a buffer of sorted indices. Keys are first built into the sorter's key buffer and then
 * sorted, so the two calls must stay in that order. The sorter is kept between calls and is
 * rebuilt only when the element count changes.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ZSortBuffer : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		ZKeyBuilder keyBuilder;
		SortShaders sortShaders;
		SortKeyValuePair sorter;
		
		public ZSortBuffer(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			this.keyBuilder = new ZKeyBuilder(graphicsDevice);
			this.sortShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>();
		}
		
		public void Dispose()
		{
			Utilities.SafeDispose(ref sorter);
			Utilities.SafeDispose(ref keyBuilder);
			
			this.graphicsDevice.ShaderCollectionFactory.Release(this.sortShaders);
		}
		
		[Operator(false)]
		[Metadata("flt.library.graphics.direct3d11.buffer.zsort", "ZSort", "Buffer", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
		public StructuredBufferReadView This(
			StructuredBufferReadView readView,
			Camera camera,
			bool backToFront = true)
		{
			if (readView == null) return null;
			// Only a stride of 12 bytes, three floats per element, is accepted; any other layout
			// returns null.
			if (readView.Stride != sizeof(float)*3) return null;
			
			// For example, a sorter sized for 1000 elements is disposed and replaced when a
			// 2000-element view arrives.
			if (sorter != null && sorter.SortedIndexBuffer.ElementCount != readView.ElementCount)
			{
				sorter.Dispose();
				sorter = null;
			}
			
			if (sorter == null) sorter = new SortKeyValuePair(graphicsDevice, this.sortShaders, readView.ElementCount);
			
			// A null camera falls back to a new default Camera for its view matrix.
			var cam = camera ?? new Camera();
			keyBuilder.BuildTable(graphicsDevice.GraphicsContext, readView, cam.ViewMatrix, sorter.WriteKeyBuffer, readView.ElementCount, !backToFront);
			sorter.Sort(graphicsDevice.GraphicsContext, readView.ElementCount, !backToFront);
			
			// The returned buffer belongs to the sorter, so later calls reuse it and it is
			// disposed along with the sorter.
			return sorter.SortedIndexBuffer;
		}
	}
}
