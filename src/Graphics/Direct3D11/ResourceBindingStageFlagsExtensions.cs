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
  /// Extension methods for stage flags.
  /// </summary>
  [ComVisible( false )]
  public static class ResourceBindingStageFlagsExtensions 
  {
    /// <summary>
    /// Verify if contains flag.
    /// </summary>
    public static bool ContainsFlags (this ResourceBindingStageFlags flagList, ResourceBindingStageFlags flagToCheck) 
    {
      // True if any one of the checked flags is set, not only when all of them are.
      return (flagList & flagToCheck) != 0;
    }
  }

}
