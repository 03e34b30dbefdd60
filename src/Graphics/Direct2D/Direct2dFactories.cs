/*
 * Creates the Direct2D and DirectWrite factories together and disposes them together. The Direct2D
 * factory is multithreaded, so Direct2D serialises access and it can be used from several threads.
 * The DirectWrite factory is shared, so its cached font data is shared with other shared factories
 * in the process.
 */
using System;
using SharpDX.Direct2D1;
using SharpDX.Windows;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using System.Runtime.InteropServices;
using SharpDX.DirectWrite;
using D2D_Factory1 = SharpDX.Direct2D1.Factory1;
using Factory1 = SharpDX.DirectWrite.Factory1;

using FactoryType = SharpDX.Direct2D1.FactoryType;
using System.Collections.Concurrent;

using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct2D
{
    [ComVisible(false)]
    public class Direct2dFactories : IDisposable
    {
        D2D_Factory1 d2dFactory;
        Factory1 dwriteFactory;

        public Direct2dFactories()
        {
            this.d2dFactory = new D2D_Factory1(SharpDX.Direct2D1.FactoryType.MultiThreaded);
            this.dwriteFactory = new Factory1(SharpDX.DirectWrite.FactoryType.Shared);
        }

        public D2D_Factory1 D2DFactory
        {
            get { return this.d2dFactory; }
        }

        public Factory1 DirectWriteFactory
        {
            get { return this.dwriteFactory; }
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.d2dFactory);
            SeldaVik.Core.Utilities.SafeDispose(ref this.dwriteFactory);
        }
    }
}
