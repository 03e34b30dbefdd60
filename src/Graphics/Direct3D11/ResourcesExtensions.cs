#region Using Directives

using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

#region SharpDX

using SharpDX;
using SharpDX.DXGI;
using SharpDX.IO;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using SharpDX.Mathematics;

#endregion // SharpDX

#endregion

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// Represents a collection of extension methods for <see cref="ResourceBindingTableBuilder"/>.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public static class ResourceBindingTableBuilderExtensionMethods 
  {
    /// <summary>
    /// Add a new static sampler at <see cref="ResourceBindingTableBuilder"/>.
    /// </summary>
    public static ResourceBindingTableBuilder AddStaticSampler (this ResourceBindingTableBuilder builder, SamplerState samplerState, int slot, ResourceBindingStageFlags flags) 
    {
      // A null sampler stores a null pointer, which leaves that slot unbound.
      var pointer = samplerState == null ? IntPtr.Zero : samplerState.NativePointer;
      return builder.AddStaticSamplerEntry( pointer, slot, flags );
    }

    /// <summary>
    /// Add a new static sampler at <see cref="ResourceBindingTableBuilder"/>.
    /// </summary>
    public static ResourceBindingTableBuilder AddStaticSamplerPreset (this ResourceBindingTableBuilder builder, Direct3D11GraphicsDevice graphicsDevice, SamplerStatePreset samplerStatePreset, int slot, ResourceBindingStageFlags flags) 
    {
      // The preset state comes from the device's shared cache, so the table does not own it.
      var sampler = graphicsDevice.RenderStates.Sampler.GetState( samplerStatePreset );
      return builder.AddStaticSamplerEntry( sampler.NativePointer, slot, flags );
    }
  }

  /// <summary>
  /// <see cref="MsaaSampleCount"/> extension methods.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public static class MsaaSampleCountExtensions 
  {    
    /// <summary>
    /// Retrieve the <see cref="SampleDescription"/> for a given <see cref="MsaaSampleCount"/>.
    /// </summary>
    public static SampleDescription GetSampleDescription (this MsaaSampleCount sampleCount) 
    {
      // create
      SampleDescription sampleDescription;
      sampleCount.GetSampleDescription( out sampleDescription );

      return sampleDescription;
    }

    /// <summary>
    /// Retrieve the <see cref="SampleDescription"/> for a given <see cref="MsaaSampleCount"/>.
    /// </summary>
    public static void GetSampleDescription (this MsaaSampleCount sampleCount, out SampleDescription sampleDescription) 
    {
      // The enum value is used directly as the sample count, so each member must equal its count.
      sampleDescription.Count   = (int)sampleCount;
      // Quality 0 is the standard level that every supported sample count allows.
      sampleDescription.Quality = 0; // standard sampler desc
    }
  }
}
