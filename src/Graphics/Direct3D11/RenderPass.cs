#region Using Directives

using System;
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
  ///   Represents entry point for a render pass, which includes description of
  ///   render target(s), clear flags, etc.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public struct RenderPass 
  {

    /// <summary>
    /// Number of entries at <see cref="RenderTargets"/>.
    /// </summary>
    public int RenderTargetCount;

    /// <summary>
    /// Store all render targets supported by a pipeline.
    /// </summary>
    public RenderPassTargets RenderTargets;

    /// <summary>
    /// Store all clear colors for all render targets.
    /// </summary>
    public RenderPassClearColor ClearColors;

    /// <summary>
    /// Stores the depth stencil view to be used.
    /// </summary>
    public IntPtr DepthStencil;

    /// <summary>
    /// Value used to clear depth buffer.
    /// </summary>
    public float ClearDepthValue;

    /// <summary>
    /// Value used to clear stencil buffer.
    /// </summary>
    public byte ClearStencilValue;
    

    /// <summary>
    /// Stores the flag to use with ClearRenderTargetView.
    /// Where 1 indicate that such RTXX must be cleaned.
    /// </summary>
    byte clearRtMask;

    /// <summary>
    /// Clear Mask for the render targets.
    /// </summary>
    public byte ClearMask
    {
      get { return this.clearRtMask; }
    }

    /// <summary>
    /// Hold the clear options.
    /// </summary>
    ClearOptions clearOptions;

    /// <summary>
    /// Set the depth stencil the <see cref="RenderPass"/> should use.
    /// </summary>
    public void SetDepthStencil (IntPtr viewPointer) 
    {
      this.DepthStencil = viewPointer;
    }


    /// <summary>
    /// Set a clear color for ALL render targets.
    /// </summary>
    public void SetClearColor (Color4 clearColor) 
    {
      this.ClearColors.rt0 = clearColor;
    }

    /// <summary>
    /// Set a clear color for a specified render target.
    /// </summary>
    public unsafe void SetClearColor (Color4 clearColor, int location) 
    {
      if (location < 0 || location >= 8)
        throw new ArgumentOutOfRangeException("location");

      fixed (RenderPassClearColor* colors = &this.ClearColors)
        ((Color4*)colors)[location] = clearColor;
    }

    /// <summary>
    /// Specify that a render pass should clear each render target with its own color.
    /// </summary>
    public void SetClearPerTarget () 
    {
      // Options are only ever OR-ed in; nothing in this struct clears a flag once it is set.
      this.clearOptions |= ClearOptions.ColorPerChannel;
    }

    /// <summary>
    /// Specify how a render pass should clear the depth and stencil buffer.
    /// </summary>
    /// <param name="clearDepth"></param>
    /// <param name="clearStencil"></param>
    public void SetDepthClear(bool clearDepth, bool clearStencil, float clearDepthValue, byte clearStencilValue) 
    {
      // The values are stored even when the matching clear flag is false.
      this.ClearDepthValue   = clearDepthValue;
      this.ClearStencilValue = clearStencilValue;

      if(clearDepth) 
      {
        this.clearOptions |= ClearOptions.Depth;
      }

      if(clearStencil) 
      {
        this.clearOptions |= ClearOptions.Stencil;
      }
    }

  }
}
