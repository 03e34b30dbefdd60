#region Using Directives

using System;
using System.Runtime.InteropServices;

using SharpDX;

#region SharpDX

using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics;

#endregion // SharpDX

using SeldaVik.Core;

#endregion

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// Represents the depth-stencil buffer configuration to be used at the OM.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public struct DepthBufferDesc : IEquatable<DepthBufferDesc> 
  {
    /// <summary>
    /// Dimensions of <see cref="DepthBufferDesc"/>.
    /// </summary>
    public Size2 Size;

    /// <summary>
    /// Format of <see cref="DepthBufferDesc"/>.
    /// </summary>
    public DepthFormat Format;

    /// <summary>
    /// Equals is overridden without Equals(object) or GetHashCode, so hashed collections and the
    /// object overload use the default struct comparison.
    /// </summary>
    public bool Equals(DepthBufferDesc other) 
    {
      return this.Size   == other.Size && 
             this.Format == other.Format;
    }
  }

}
