/*
 * Builds RenderWindow instances that all share one Direct3D11 graphics device and one Direct2D
 * context. The behaviour list comes from a delegate called once per window. Whether windows share
 * behaviour objects therefore depends on what that delegate returns.
 */
using System;
using System.Windows.Forms;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.Windows;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;
using Matrix = SharpDX.Matrix;
using Device = SharpDX.Direct3D11.Device;
using SeldaVik.Core.Collections;
using System.Collections.Generic;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct2D;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
    public sealed class RenderWindowFactory : IRenderWindowFactory
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Direct2DRenderContext d2dContext;
        readonly Func<IReadOnlyList<IRenderWindowBehaviour>> behavioursFactory;

        public RenderWindowFactory(Direct3D11GraphicsDevice graphicsDevice, Direct2DRenderContext d2dContext, 
            Func<IReadOnlyList<IRenderWindowBehaviour>> behaviours)
        {
            this.graphicsDevice = graphicsDevice;
            this.d2dContext = d2dContext;
            this.behavioursFactory = behaviours;
        }

        public RenderWindow CreateRenderWidow(INamed source, RenderWindowCreationOptions creationOptions)
        {
            // The behaviours delegate is invoked on every call, and the new window attaches
            // whatever list it returns.
            return new RenderWindow(this.graphicsDevice, this.d2dContext, source, creationOptions, this.behavioursFactory());
        }
    }
}
