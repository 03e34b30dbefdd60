using System.Drawing;
using SharpDX;
using SharpDX.Windows;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using Device = SharpDX.Direct3D11.Device;
using SharpDX.DXGI;
using System.Diagnostics.CodeAnalysis;
using Resource = SharpDX.Direct3D11.Resource;
using SharpDX.Multimedia;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Desktop
{
    /// <summary>
    /// Typical scratch pad for quickly testing stuff
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Not necessary")]
    public class RenderControl
    {
    }
}
