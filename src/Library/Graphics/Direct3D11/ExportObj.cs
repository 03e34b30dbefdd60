/*
 * Stores the Direct3D11 graphics device it is constructed with and rejects a null device with
 * ArgumentNullException, so the field is never null after construction.
 */
using System;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExportObj
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;

        public ExportObj(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;
        }
    }
}
