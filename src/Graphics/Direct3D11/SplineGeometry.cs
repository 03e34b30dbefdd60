/*
 * Allocates and holds GPU storage for a set of splines described by a SplineGeometryDescription.
 * For each attribute in the description, the constructor creates one writeable structured buffer,
 * sized from the description, and keeps a read view of it. GetBuffer looks up a view by attribute,
 * and Dispose releases all views.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Splines;

using Buffer = SharpDX.Direct3D11.Buffer;
using DxVector3 = SharpDX.Vector3;
using DxVector2 = SharpDX.Vector2;

#endregion // Using Directives

namespace SeldaVik.Graphics.Direct3D11
{
  [ComVisible( false )]
  public class SplineGeometry : IDisposable
  {
    private readonly SplineGeometryDescription description;

    public int SplineCount
    {
      get
      {
        return this.description.SplineCount;
      }
    }

    public int ControlPointPerSpline
    {
      get
      {
        return this.description.ControlPointPerSpline;
      }
    }

    /// <summary>
    /// Linear search in description order; returns the first buffer whose attribute matches, or
    /// null if none does.
    /// </summary>
    public StructuredBufferReadView GetBuffer (SplineAttribute attribute)
    {
      foreach(var buffer in this.buffers) 
      {
        if(buffer.desc.Attribute == attribute) 
        {
          return buffer.bufferView;
        }        
      }

      return null;
    }

    private struct SplineGeometryBuffer
    {
      public SplineAttributeDescription desc;
      public StructuredBufferReadView bufferView;
    }

    private List<SplineGeometryBuffer> buffers = new List<SplineGeometryBuffer>();

    public SplineGeometry (Direct3D11GraphicsDevice graphicsDevice, SplineGeometryDescription description)
    {
      this.description = description;

      foreach(var att in this.description.Attributes) 
      {
        // Each buffer holds GetElementCount(att) elements of the attribute's element size. The
        // using block disposes the buffer object once its read view has been taken; only the view
        // is kept.
        using(var gpuBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(
          description.GetElementCount (att), att.Attribute.GetElementSize())
        )
        {
          this.buffers.Add (
            new SplineGeometryBuffer {
              bufferView = gpuBuffer.AcquireReadView(),
              desc = att
            }
          )
          ;
        }
      }
    }

    public void Dispose()
    {
      // Disposes every view; clearing the list afterwards makes a second Dispose call do nothing.
      foreach(SplineGeometryBuffer sbuffer in buffers) 
      {
        sbuffer.bufferView.Dispose();
      }

      this.buffers.Clear();
    }
  }

} // namespace SeldaVik.Graphics.Direct3D11
