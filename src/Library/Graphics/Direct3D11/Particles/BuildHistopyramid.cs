/*
 * Node that feeds a buffer of positions into a histopyramid builder and returns that builder. The
 * shader collection is acquired once in the constructor and handed back in Dispose. The builder is
 * kept between calls and rebuilt only when the cell count changes, so the returned object stays
 * owned by this node.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
	[ComVisible(false)]
	[ServiceImporter]
	public class BuildHistopyramid : IDisposable
	{
        private Direct3D11GraphicsDevice graphicsDevice;
        private HistoPyramid3dBuilder builder;
        private HistoPyramidShaders shaders;

        public BuildHistopyramid(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The shader collection comes from the device factory and must go back to that factory
            // through Release, not through Dispose.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<HistoPyramidShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            if (this.builder != null)
            {
                this.builder.Dispose();
                this.builder = null;
            }
        }

        [Metadata("flt.library.graphics.direct3d11.buffer.histopyramid", "HistoPyramid", "Buffer", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public HistoPyramid3dBuilder This(StructuredBufferReadView positionBufferView, Matrix transform, [Default(16)]int cellCount)
        {
            if (positionBufferView == null)
            {
                return null;
            }
            // Each element must be exactly 12 bytes, which means three 4-byte components; any
            // other layout returns null without touching the builder.
            if (positionBufferView.Stride != 3 * 4)
            {
                return null;
            }
            if (this.builder != null && this.builder.CellCount != cellCount)
            {
                this.builder.Dispose();
                this.builder = null;
            }
            if (this.builder == null)
            {
                this.builder = new HistoPyramid3dBuilder(this.graphicsDevice, this.shaders, cellCount);
            }
            // Runs the build for every element in the buffer on the device's immediate context.
            this.builder.Apply(this.graphicsDevice.GraphicsContext, positionBufferView, transform, positionBufferView.ElementCount);
            return this.builder;
        }
	}
}
