using System;

namespace SeldaVik.Graphics.Direct3D11
{
  public partial struct ResourceBindingTable
  {
    public unsafe void InitShaderView (int index, int slot, int count, ResourceBindingStageFlags flags)
    {
      this.Bindings[this.ShaderViewLocation + index] = new ResourceBindingEntry( slot, count, flags );
    }

    public unsafe void InitConstantBuffer (int index, int slot, int count, ResourceBindingStageFlags flags)
    {
      this.Bindings[this.CBufferLocation + index] = new ResourceBindingEntry( slot, count, flags );
    }

    public unsafe void InitSampler (int index, int slot, int count, ResourceBindingStageFlags flags)
    {
      this.Bindings[this.SamplerLocation + index] = new ResourceBindingEntry( slot, count, flags );
    }

    public unsafe void InitWriteView (int index, int slot, int count)
    {
      this.WriteViewBindings[index] = new WriteViewBindingEntry( slot, count );
    }

    /// <summary>
    /// Sets the native shader resource view pointer at position resourceIndex of shader view entry
    /// tableIndex; IntPtr.Zero unbinds it.
    /// </summary>
    public unsafe void SetShaderResource (int tableIndex, int resourceIndex, IntPtr view)
    {
      this.Bindings[this.ShaderViewLocation + tableIndex].Resources[resourceIndex] = view;
    }

    public unsafe void SetConstantBuffer (int tableIndex, int resourceIndex, IntPtr buffer)
    {
      this.Bindings[this.CBufferLocation + tableIndex].Resources[resourceIndex] = buffer;
    }

    public unsafe void SetSampler (int tableIndex, int resourceIndex, IntPtr samplerState)
    {
      this.Bindings[this.SamplerLocation + tableIndex].Resources[resourceIndex] = samplerState;
    }

    /// <summary>
    /// Sets the native unordered access view pointer and the counter value it is bound with.
    /// </summary>
    public unsafe void SetWriteView (int tableIndex, int resourceIndex, IntPtr view, int initialCount)
    {
      this.WriteViewBindings[tableIndex].Resources[resourceIndex] = view;
      this.WriteViewBindings[tableIndex].InitialCount[resourceIndex] = initialCount;
    }

    /// <summary>
    /// Frees every entry and the tables; copies of this struct share them, so only one copy may
    /// call Dispose.
    /// </summary>
    public unsafe void Dispose ()
    {
      for (int i = 0; i < this.totalElementCount; i++)
        this.Bindings[i].Dispose();
      for (int i = 0; i < this.uav_count; i++)
        this.WriteViewBindings[i].Dispose();

      SeldaVik.Core.Utilities.FreeMemory( new IntPtr( this.Bindings ) );
      SeldaVik.Core.Utilities.FreeMemory( new IntPtr( this.WriteViewBindings ) );
      this.Bindings = null;
      this.WriteViewBindings = null;
    }
  }
}
