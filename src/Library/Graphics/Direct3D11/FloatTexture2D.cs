/*
 * Node that turns a spread of floats into an immutable single-channel 32-bit float 2D texture of a
 * given width and height. Each call releases the previous texture before building the new one, and
 * the instance owns the returned read view until the next call or Dispose.
 */
using System;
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
	public class FloatTexture2d : IDisposable
	{
        private Direct3D11GraphicsDevice graphicsDevice;

        private Texture2dReadView readView;


        public FloatTexture2d(Direct3D11GraphicsDevice graphicsDevice)

        {

            if (graphicsDevice == null)

            {

                throw new ArgumentNullException("graphicsDevice");

            }

            this.graphicsDevice = graphicsDevice;

        }

 

        [Metadata("flt.library.graphics.direct3d11.textures.float", "FloatTexture2D", "Direct3D11", SubCategory = "", Author = "jdoe", Help = "")]

        [Operator(false)]

        [FlowControl("Apply", true)]

        public Texture2dReadView Create(Spread<float> data, int width = 16, int height = 16)

        {

            // The previous view is released before anything else, so an empty spread leaves no new
            // texture behind.
            Dispose();

            if (data.SliceCount > 0)

            {

                // Four bytes per texel: the default 16 x 16 needs 256 floats, 1024 bytes and a row
                // pitch of 64.
                using (DataStream ds = new DataStream(width * height * 4, true, true))

                {

                    var dataLength = width * height;

                    for (int i = 0; i < dataLength; i++)
                    {

                        ds.Write(data[i]);

                    }

                    ds.Position = 0;

                    // DataPointer is the stream's base address, so the rectangle reads the rows
                    // from the first float written. Only the read view is kept, because the
                    // texture wrapper is disposed as the block ends.
                    using (var texture = graphicsDevice.ResourceFactory.CreateImmutableTexture2d(new Size2(width, height), Format.R32_Float, new DataRectangle(ds.DataPointer, width * 4)))

                    {

                        readView = texture.AcquireReadView();

                    };

                };

            }

            return readView;



        }

        public void Dispose()
        {
	        SeldaVik.Core.Utilities.SafeDispose<Texture2dReadView>(ref this.readView);
        }
	}
}
