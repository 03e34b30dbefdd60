#region Using Directives

using System.Linq;
using System.Runtime.InteropServices;

#region SharpDX

using SharpDX;
using SharpDX.DXGI;
using SharpDX.IO;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Windows;
using SharpDX.Mathematics;

#endregion // SharpDX

#endregion

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// <see cref="InputElement"/> array extension methods.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public static class InputElementExtensions 
  {
    /// <summary>
    /// Pick a set of input element.
    /// </summary>
    public static InputElement[] Pick (this InputElement[] elements, params int[] indices) 
    {
      // Each index must be within elements, or an IndexOutOfRangeException is thrown; repeated
      // indices copy the same element.
      var picked = new InputElement[indices.Length];

      for(int i = 0; i < picked.Length; i++) 
      {
        picked[i] = elements[indices[i]];
      }

      return picked;
    }

    /// <summary>
    /// Set the slot for each input elements of this array.
    /// </summary>
    public static InputElement[] ArraySlot (this InputElement[] elements) 
    {
      // Works on a copy, because InputElement is a struct; the caller's array keeps its slots.
      var array = elements.ToArray();

      for(int i = 0; i < array.Length; i++)
      {
        // Slot i means one vertex buffer per element, matching how QuadGeometry maps custom
        // elements to buffers.
        array[i].Slot = i;
      }

      return array;
    }

    /// <summary>
    /// Verify if two array of <see cref="InputElement"/> have the same order.
    /// </summary>
    public static bool EqualWithOrder (this InputElement[] left, InputElement[] right) 
    {
      // Two nulls count as equal, and a null never equals a non-null array.
      if(left == null && right == null) return true;
      if(left == null || right == null) return false;
      if(left.Length != right.Length) return false;
      if(left.Length == 0) return true;

      for(int i = 0; i < left.Length; i++) 
      {
        if(left[i] != right[i]) 
        {
          return false;
        }
      }

      return true;
    }

  }
}
