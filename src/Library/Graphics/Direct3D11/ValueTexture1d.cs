/*
 * Node that uploads a spread of floats as an immutable single-channel 32-bit float 1D texture, one
 * texel per slice. Every call releases the previous texture first, and the instance owns the
 * returned view until the next call or Dispose.
 */
using System;

using System.IO;

using System.Collections.Concurrent;


using System.Runtime.InteropServices;

using SeldaVik.Core;

using SeldaVik.Core.Collections;

using SeldaVik.Graphics.Direct3D11;


using SeldaVik.Runtime.Attributes;

using SharpDX;

using SharpDX.Direct3D11;

using SharpDX.DXGI;



namespace SeldaVik.Library.Graphics.Direct3D11

{
	[ComVisible(false)]

	[ServiceImporter]

	public class ValueTexture1d : IDisposable

	{

        private Direct3D11GraphicsDevice graphicsDevice;

        private Texture1dReadView readView;

        public ValueTexture1d (Direct3D11GraphicsDevice graphicsDevice)

        {

            if (graphicsDevice == null)

            {

                throw new ArgumentNullException("graphicsDevice");

            }

            this.graphicsDevice = graphicsDevice;

        }

 

        [Metadata("flt.library.graphics.direct3d11.textures.value1d", "ValueTexture1D", "Direct3D11", SubCategory = "", Author = "jdoe", Help = "")]

        [Operator(false)]

        [FlowControl("Apply", true)]

        public Texture1dReadView Create ( Spread<float> data)

        {

            // Releasing first means an empty spread leaves no texture, and the field is null when
            // returned.
            this.Dispose();

            if (data.SliceCount > 0)

            {

                // The spread's backing array is pinned for as long as the stream lives, and the
                // stream only needs to live until the immutable texture has copied its initial
                // data.
                using (DataStream ds = DataStream.Create<float>(data.Buffer, true, true, 0, true))

                {

                    // The width is SliceCount, so a spread of 5 floats becomes 5 texels and takes
                    // 20 bytes from the buffer.
                    this.readView = this.graphicsDevice.ResourceFactory.CreateImmutableTexture1d(data.SliceCount, SharpDX.DXGI.Format.R32_Float, ds);

                };

            }

            return this.readView;

        }

 

        public void Dispose()

        {

            if (this.readView != null)

            {

                this.readView.Dispose();

                this.readView = null;

            }

        }

	}

}
