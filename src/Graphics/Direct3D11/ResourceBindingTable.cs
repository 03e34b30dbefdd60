/*
 * Describes which shader resource views, constant buffers, samplers and compute write views a
 * pipeline must bind, stored as unmanaged arrays of native pointers. The builder collects entries
 * per category through chained Add calls; the order of those calls fixes each entry's index within
 * its category. Build then allocates a table and initializes every entry. After that it writes the
 * native pointers of static samplers and static constant buffers into their entries. All other
 * pointers stay zero until they are set later.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#region SharpDX

using SharpDX;
using SharpDX.DXGI;
using SharpDX.IO;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using SharpDX.Windows;
using SharpDX.Mathematics;

#endregion // SharpDX

using SeldaVik.Core;

#endregion

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// One contiguous range of pipeline slots, BeginSlot to BeginSlot + Count - 1, with one native
  /// pointer per slot.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public struct ResourceBindingEntry : IDisposable 
  {
    public int BeginSlot;
    public int Count;
    public unsafe IntPtr* Resources; // Shader resource can be considered null.
    /// <summary>
    /// Pipeline stages this range is bound to, tested with ContainsFlags.
    /// </summary>
    public ResourceBindingStageFlags Flags;

    public unsafe ResourceBindingEntry(int slot, int count, ResourceBindingStageFlags flags) 
    {
      this.BeginSlot = slot;
      this.Count     = count;
      this.Flags     = flags;
      // The zeroed block means every slot starts as a null pointer until a resource is assigned.
      this.Resources = (IntPtr*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(IntPtr) * this.Count, 16);
    }

    /// <summary>
    /// The struct holds a raw pointer, so every copy shares the same block; only one copy may be
    /// disposed.
    /// </summary>
    public unsafe void Dispose() 
    {
      SeldaVik.Core.Utilities.FreeMemory(new IntPtr(this.Resources));
    }
  }

  /// <summary>
  /// Like ResourceBindingEntry, but for write views, with a second per-slot array of ints next to
  /// the resource pointers.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public struct WriteViewBindingEntry : IDisposable 
  {
    public int BeginSlot;
    public int Count;
    public unsafe IntPtr* Resources;
    public unsafe int* InitialCount;

    public unsafe WriteViewBindingEntry(int slot, int count) 
    {
      this.BeginSlot    = slot;
      this.Count        = count;
      this.Resources    = (IntPtr*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(IntPtr) * this.Count, 16);
      this.InitialCount = (int*) SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(int) * this.Count, 16); // used to keep track of insertion point
    }

    /// <summary>
    /// Frees both per-slot arrays; as with ResourceBindingEntry, copies share them, so dispose only
    /// once.
    /// </summary>
    public unsafe void Dispose() 
    {
      SeldaVik.Core.Utilities.FreeMemory(new IntPtr(this.Resources));
      SeldaVik.Core.Utilities.FreeMemory(new IntPtr(this.InitialCount));
    }
  }

  /// <summary>
  /// Keep track of resource that must be bound at the graphics pipeline.
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public partial struct ResourceBindingTable : IDisposable 
  {
    /// <summary>
    /// Start index and entry count of each category inside the single Bindings array.
    /// </summary>
    int ShaderViewLocation;
    int ShaderViewEntryCount;

    int CBufferLocation;
    int CBufferEntryCount;

    int SamplerLocation;
    int SamplerEntryCount;

    /// <summary>
    /// Holds the total amount of <see cref="ShaderResourceView"/> that must be bound before a render, mantained for performance.
    /// </summary>
    int totalElementCount;

    /// <summary>
    /// Holds all binding entrys.
    /// </summary>
    public unsafe ResourceBindingEntry* Bindings;

    /// <summary>
    /// Write view entries live in their own array of this length, apart from Bindings.
    /// </summary>
    int uav_count;
    public unsafe WriteViewBindingEntry* WriteViewBindings;

    /// <summary>
    /// Allocate memory for the vars.
    /// </summary>
    public unsafe ResourceBindingTable (int shaderViewCount, int cbufferCount, int samplerCount, int uav_count)
    {
      this.ShaderViewEntryCount = shaderViewCount;
      this.CBufferEntryCount    = cbufferCount;
      this.SamplerEntryCount    = samplerCount;

      // The three categories are packed back to back. Example: 3 shader views, 2 constant buffers
      // and 1 sampler give locations 0, 3 and 5 and a total of 6 entries.
      this.ShaderViewLocation = 0;
      this.CBufferLocation    = this.ShaderViewLocation  + shaderViewCount;
      this.SamplerLocation    = this.CBufferLocation     + this.CBufferEntryCount;
      this.totalElementCount     = this.SamplerLocation     + samplerCount;

      // Zeroed memory leaves each entry with Count 0 and a null Resources pointer until it is
      // initialized.
      this.Bindings = (ResourceBindingEntry*)SeldaVik.Core.Utilities.AllocateMemoryZero( Marshal.SizeOf<ResourceBindingEntry>() *  this.totalElementCount, 16 );
      
      this.uav_count  = uav_count;
      this.WriteViewBindings = (WriteViewBindingEntry*)SeldaVik.Core.Utilities.AllocateMemoryZero( Marshal.SizeOf<WriteViewBindingEntry>() * this.uav_count, 16 );
    }

  }

  /// <summary>
  /// Create instances of <see cref="ResourceBindingTable"/>
  /// </summary>
  [ComVisible( false )] // <-------- http://msdn.microsoft.com/en-us/library/1dz8byfh.aspx
  public sealed class ResourceBindingTableBuilder 
  {
    // binding desc
    struct BindingDesc 
    {
      /// <summary>
      /// Global slot of the first element, number of consecutive slots, and the stages they are
      /// bound to.
      /// </summary>
      public int slot;
      public int count;
      public ResourceBindingStageFlags flags;
    }
    struct StaticBindingDesc 
    {
      /// <summary>
      /// Index of the owning entry within its category, the element within that entry, and the
      /// native pointer to store there.
      /// </summary>
      public int tableIndex;
      public int resourceIndex;
      public IntPtr dataPointer;
    }

    /// <summary>
    /// List order becomes entry order in the built table.
    /// </summary>
    List<BindingDesc> shaderResources  = new List<BindingDesc>();
    List<BindingDesc> constantBuffers  = new List<BindingDesc>();
    List<BindingDesc> samplers         = new List<BindingDesc>();
    List<BindingDesc> uav = new List<BindingDesc>();

    List<StaticBindingDesc> staticSamplers       = new List<StaticBindingDesc>();
    List<StaticBindingDesc> staticConstantBuffers = new List<StaticBindingDesc>();

    /// <summary>
    /// This and the next two counts give entries, not slots; an AddStaticSamplerEntries call with
    /// four samplers adds one entry.
    /// </summary>
    public int ConstantBufferCount
    {
      get { return this.constantBuffers.Count; }
    }

    public int ShaderResourceCount
    {
      get
      {
        return this.shaderResources.Count;
      }
    }
    public int SamplerCount
    {
      get { return this.samplers.Count; }
    }

    /// <summary>
    ///  Initialize a new instance of <see cref="ResourceBindingTableBuilder"/>.
    /// </summary>
    public ResourceBindingTableBuilder() 
    {
    }

    /// <summary>
    /// Add a new shader resource view binding entry at <see cref="ResourceBindingTable"/>.
    /// </summary>
    /// <param name="slot">Global position where resource is going to be looked up at the pipeline.</param>
    /// <param name="count">Number of shader resource view enclosed.</param>
    public ResourceBindingTableBuilder AddShaderResourcesEntry (int slot, int count, ResourceBindingStageFlags flags) 
    {
      this.shaderResources.Add( new BindingDesc { slot = slot, count = count , flags = flags} );

      return this;
    }

    /// <summary>
    /// Add a new constant buffer binding entry at <see cref="ResourceBindingTable"/>.
    /// </summary>
    public ResourceBindingTableBuilder AddConstantBufferEntry (int slot, int count, ResourceBindingStageFlags flags) 
    {
      this.constantBuffers.Add( new BindingDesc { slot = slot, count = count, flags = flags } );
      return this;
    }

    /// <summary>
    /// Add a new sampler binding entry at <see cref="ResourceBindingTable"/>.
    /// </summary>
    public ResourceBindingTableBuilder AddSamplerEntry (int slot, int count, ResourceBindingStageFlags flags) 
    {
      this.samplers.Add( new BindingDesc { slot = slot, count = count, flags = flags } );
      return this;
    }

    public ResourceBindingTableBuilder AddStaticSamplerEntry (IntPtr samplerState, int slot, ResourceBindingStageFlags flags) 
    {
      // The count before Add is the index the new entry will get, so the static record points at
      // that entry's only element, element 0.
      var index = this.samplers.Count;
      this.samplers.Add (new BindingDesc { slot = slot, count = 1, flags = flags});
      this.staticSamplers.Add (
        new StaticBindingDesc { tableIndex = index, dataPointer = samplerState, resourceIndex = 0 }
      );

      return this;
    }

    public ResourceBindingTableBuilder AddStaticConstantBufferEntry (IntPtr constantBuffer, int slot, ResourceBindingStageFlags flags) 
    {
      var index = this.constantBuffers.Count;
      this.constantBuffers.Add (new BindingDesc { slot = slot, count = 1, flags = flags});
      this.staticConstantBuffers.Add (
        new StaticBindingDesc { tableIndex = index, dataPointer = constantBuffer, resourceIndex = 0 }
      );

      return this;
    }
    
    /// <summary>
    /// Adds one entry that spans samplerStates.Length consecutive slots from slot and records one
    /// static pointer per element. Example: two states at slot 4 fill slots 4 and 5.
    /// </summary>
    public ResourceBindingTableBuilder AddStaticSamplerEntries (IntPtr[] samplerStates, int slot, ResourceBindingStageFlags flags) 
    {
      var index = this.samplers.Count;
      this.samplers.Add (new BindingDesc { slot = slot, count = samplerStates.Length, flags = flags});
      for(int i = 0; i < samplerStates.Length; i  ++) 
      {
        this.staticSamplers.Add (
          new StaticBindingDesc { tableIndex = index, dataPointer = samplerStates[i], resourceIndex = i }
        );
      }

      return this;
    }

    /// <summary>
    /// Write entries are always marked as compute-stage only.
    /// </summary>
    public ResourceBindingTableBuilder AddComputeWriteEntry(int slot, int count) 
    {
      this.uav.Add (
        new BindingDesc {
          slot = slot, count = count, flags = ResourceBindingStageFlags.Compute
        }
      );

      return this;
    }

    /// <summary>
    /// Each call allocates a new, independent table, so a builder can be reused; every table owns
    /// its own memory.
    /// </summary>
    public ResourceBindingTable Build ()
    {

      var table = new ResourceBindingTable( this.shaderResources.Count, this.constantBuffers.Count, this.samplers.Count, this.uav.Count );
      
      // shader resources
      for(int i = 0; i < this.shaderResources.Count; i++) 
      {
        table.InitShaderView( 
          i,
          this.shaderResources[i].slot, 
          this.shaderResources[i].count, 
          this.shaderResources[i].flags
        );
      }
      
      // constant buffer
      for(int i = 0; i < this.constantBuffers.Count; i++) 
      {
        table.InitConstantBuffer(
          i,
          this.constantBuffers[i].slot, 
          this.constantBuffers[i].count, 
          this.constantBuffers[i].flags
        );
      }
      
      // samplers.
      for(int i = 0; i < this.samplers.Count; i++) 
      {
        table.InitSampler(
          i,
          this.samplers[i].slot, 
          this.samplers[i].count, 
          this.samplers[i].flags
        );
      }
      
      // read-write resources
      for(int i = 0; i < this.uav.Count; i++) 
      {
        table.InitWriteView (
          i,
          this.uav[i].slot,
          this.uav[i].count
        );
      }

      // set static sampler
      for(int i = 0; i < this.staticSamplers.Count; i ++) 
      {
        // Static pointers are written only after all entries are initialized, so the target entry
        // already exists when its element is set.
        StaticBindingDesc desc = this.staticSamplers[i];

        table.SetSampler(desc.tableIndex, desc.resourceIndex, desc.dataPointer);
      }

      for(int i = 0; i < this.staticConstantBuffers.Count; i ++) 
      {
        StaticBindingDesc desc = this.staticConstantBuffers[i];

        table.SetConstantBuffer(desc.tableIndex, desc.resourceIndex, desc.dataPointer);
      }

      // The table is a struct holding raw pointers; copies returned or passed along share the same
      // memory.
      return table;
    }
  }
}
