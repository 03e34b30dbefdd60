#region Using Directives


using System.Runtime.InteropServices;

#region SharpDX

using SharpDX;
using SharpDX.DXGI;
using SharpDX.IO;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics;

#endregion // SharpDX

#endregion

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// Create binding descriptions for <see cref="RawBuffer"/> instances.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public struct RawBufferBinding 
  {
    /// <summary>
    /// Exposed readonly property.
    /// </summary>
    public readonly RawBufferWriteMode WriteMode;

    /// <summary>
    /// Exposed readonly property.
    /// </summary>
    public readonly RawBufferReadFlags ReadFlags;

    /// <summary>
    /// Initialize a new instance of <see cref="RawBufferBinding"/>.
    /// </summary>
    public RawBufferBinding(RawBufferReadFlags readFlags, RawBufferWriteMode writeMode) 
    {
      // Only stores the two values; nothing here checks that the read flags and write mode fit
      // together.
      this.ReadFlags  = readFlags;
      this.WriteMode  = writeMode;
    }
  }
}
