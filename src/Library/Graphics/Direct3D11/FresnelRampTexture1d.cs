/*
 * Node that caches a Fresnel ramp texture and rebuilds it only when the requested width or power
 * changes. The cached view is shared across calls, so callers must not dispose it, and Dispose
 * clears the field so the next Create builds afresh.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Library.Graphics.Direct3D11.Algorithms;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[ServiceImporter]
	public class FresnelRampTexture1d : IDisposable
	{
        private Direct3D11GraphicsDevice graphicsDevice;

        private float oldTerm;

        private Texture1dReadView readView;

        public FresnelRampTexture1d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.textures.fresnelramp", "FresnelRamp", "Direct3D11", SubCategory = "Texture1D", Author = "jdoe", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Texture1dReadView Create(int width = 256, float skyTerm = 16f)
        {
            if (readView != null)
            {
                // Any change in width or term throws the old view away. The float comparison is
                // exact, so 16 and 16.0001 count as different.
                if (readView.Width != width || oldTerm != skyTerm)
                {
                    Dispose();
                }
            }
            if (readView == null)
            {
                readView = Algorithms.FresnelMap1d.CreateFresnelMap(graphicsDevice, width, skyTerm);
            }
            // The term is recorded after every call, so the next call compares against the values
            // that produced the current view.
            oldTerm = skyTerm;
            return readView;
        }

        public void Dispose()
        {
            if (readView != null)
            {
                readView.Dispose();
                readView = null;
            }
        }
	}
}
