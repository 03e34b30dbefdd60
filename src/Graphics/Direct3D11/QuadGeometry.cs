/*
 * Wraps a geometry's GPU vertex buffer views, optional index buffer view, layout description and
 * optional bounding box, and answers queries about them. The layout decides how a semantic name
 * such as "POSITION" maps to a vertex buffer. A preset layout uses fixed buffer positions for each
 * semantic. A custom layout maps the i-th input element to the i-th vertex buffer. The vertex and
 * index counts are either known on the CPU or stored in a GPU buffer; in the second case they are
 * read back through the graphics context's readback pipeline.
 */
#region Using Directives

using System.Linq;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Graphics.Geometry.Quads;

using Buffer = SharpDX.Direct3D11.Buffer;
using DxVector3 = SharpDX.Vector3;
using DxVector2 = SharpDX.Vector2;

#endregion // Using Directives

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// Represents the storage of triangles.
  /// </summary>
  [ComVisible( false )]
  public class QuadGeometry
  {
    /// <summary>
    /// One read view per vertex stream, in the order the layout expects; index 0 is used for vertex
    /// counts and for POSITION in every preset that has it.
    /// </summary>
    private VertexBufferReadView[] vertexBufferReadViews;

    private IndexBufferReadView indexBufferReadView;

    /// <summary>
    /// Picks the path used by HasAttribute and TryGetReadView: preset layouts go by the layout
    /// enum, custom layouts by the input element list.
    /// </summary>
    private GeometryLayout geometryLayout;
    
    /// <summary>
    /// Readback the actual number of vertices inside this buffer.
    /// Use only for debuging, as this method blocks the GPU-CPU flow.
    /// </summary>
    public int ReadVertexCountDebug (Direct3D11GraphicsContext graphicsContext)
    {
      // Only the first vertex buffer's count view is consulted, so at least one vertex buffer view
      // must be present.
      var view = this.vertexBufferReadViews[0].VertexCountView;

      // When the count was produced on the GPU, it lives at VertexCountLocation inside
      // DispatchBuffer and has to be read back, which stalls until the GPU catches up.
      if(view.IsInGpuBuffer) 
      {
        return graphicsContext.ReadbackPipeline.ReadScalarDebug<int> (view.DispatchBuffer, view.VertexCountLocation);
      }
      else 
      {
        // Otherwise the count is already known on the CPU and is returned without touching the
        // GPU.
        return view.VertexCount;
      }
    }

    /// <summary>
    /// Readback the actual number of indices inside this buffer.
    /// Use only for debuging, as this method blocks the GPU-CPU flow.
    /// </summary>
    public int ReadIndexCountDebug (Direct3D11GraphicsContext graphicsContext)
    {
      // The nullable wrapper always holds the stored index view, so reading Value here does not
      // throw.
      var viewMaybe = this.IndexBufferView;

      if(viewMaybe.Value.IndicesView.IsInGpuBuffer)
      {
        return graphicsContext.ReadbackPipeline.ReadScalarDebug<int> (this.IndexBufferView.Value.IndicesView.DispatchBuffer, this.IndexBufferView.Value.IndicesView.IndexCountLocation);
      }
      else
      {
        viewMaybe = this.IndexBufferView;
        return viewMaybe.Value.IndicesView.IndexCount;
      }
    }

    /// <summary>
    /// Query the vertex buffers from this geometry.
    /// </summary>
    public VertexBufferReadView[] VertexBuffers
    {
      // Returns the stored array itself, so changes made by a caller are seen by this geometry.
      get { return this.vertexBufferReadViews; }
    }

    /// <summary>
    /// Query the index buffer from this geometry.
    /// </summary>
    public IndexBufferReadView? IndexBufferView
    {
      get { return this.indexBufferReadView; }
    }
    
    /// <summary>
    /// Query if this geometry layout has the given semantic in its vertex buffers.
    /// </summary>
    public bool HasAttribute (string semanticName)
    {
      if(this.geometryLayout.Type == GeometryLayoutType.Preset) 
      {
        VertexLayoutPreset layout = this.geometryLayout.Preset.Layout;

        // Names are matched exactly and case-sensitively; a preset name outside these five, such
        // as "normal", falls through to false.
        if(semanticName == "POSITION") return layout.HasPosition();
        else if(semanticName == "NORMAL") return layout.HasNormals();
        else if(semanticName == "TEXCOORD") return layout.HasTexcoords();
        else if(semanticName == "COLOR") return layout.HasColor();
        else if(semanticName == "OBJECTID") return layout.HasObjectId();
      }
      else
      {
        // For custom layouts any element with an equal semantic name counts, whatever its index.
        foreach(InputElement element in  this.geometryLayout.Custom.InputElements) 
        {
          if(element.SemanticName == semanticName) return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Query index buffer read view.
    /// </summary>
    public RawBufferReadView IndexBufferReadView
    {
      // Shader-readable raw view of the index data, for use by shaders that read indices directly
      // rather than through the input assembler.
      get { return this.indexBufferReadView.ShaderReadView; }
    }

    /// <summary>
    /// Query a specific vertex attribute, e.g. position, normal.
    /// </summary>
    public bool TryGetReadView(string SemanticName, out RawBufferReadView readView) 
    {

      // Preset layouts keep each attribute in a fixed vertex buffer: position in buffer 0, normal
      // in buffer 1, texcoord in buffer 2. Object ids sit in buffer 1 or 2, depending on whether
      // normals are present.
      if(this.geometryLayout.Type == GeometryLayoutType.Preset) 
      {
        
        // Every POSITION-capable preset keeps positions in buffer 0, so all listed cases share one
        // result.
        if(SemanticName == "POSITION")
        {
          VertexLayoutPreset layout = this.geometryLayout.Preset.Layout;
          switch(layout) 
          {
            case VertexLayoutPreset.Position3_Normal3_UV2:
            case VertexLayoutPreset.Position3_Normal3:
            case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
            case VertexLayoutPreset.Position3_Normal3_ObjectID:
            case VertexLayoutPreset.Position3:
            case VertexLayoutPreset.Position3_Color4f_UV2_Array:
            case VertexLayoutPreset.Position3_ObjectID:
              readView = this.vertexBufferReadViews[0].ShaderReadView; 
              return true;
            default:
              readView = null;
              return false;
          }
        }

        // Normals are in buffer 1 only for the presets that carry Normal3 right after Position3.
        if(SemanticName == "NORMAL")
        {
          VertexLayoutPreset layout = this.geometryLayout.Preset.Layout;
          switch(layout) 
          {
            case VertexLayoutPreset.Position3_Normal3_UV2:
            case VertexLayoutPreset.Position3_Normal3:
            case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
            case VertexLayoutPreset.Position3_Normal3_ObjectID:
              readView = this.vertexBufferReadViews[1].ShaderReadView; 
              return true;
            default:
              readView = null;
              return false;
          }
        }

        // Texcoords are in buffer 2 in all three listed presets; for Position3_Color4f_UV2_Array
        // buffer 1 is taken by the other attribute.
        if(SemanticName == "TEXCOORD")
        {
          VertexLayoutPreset layout = this.geometryLayout.Preset.Layout;
          switch(layout) 
          {
            case VertexLayoutPreset.Position3_Normal3_UV2:
            case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
            case VertexLayoutPreset.Position3_Color4f_UV2_Array:
              readView = this.vertexBufferReadViews[2].ShaderReadView; 
              return true;
            case VertexLayoutPreset.Position3_ObjectID:
            case VertexLayoutPreset.Position3_Normal3_ObjectID:
            default:
              readView = null;
              return false;              
          }
        }

        // Example: Position3_ObjectID has no normal buffer, so the id moves up to buffer 1;
        // Position3_Normal3_ObjectID puts it after the normals, in buffer 2.
        if(SemanticName == "OBJECTID")
        {
          VertexLayoutPreset layout = this.geometryLayout.Preset.Layout;
          switch(layout) 
          {
            case VertexLayoutPreset.Position3_ObjectID:
            readView = this.vertexBufferReadViews[1].ShaderReadView; 
            return true;
            case VertexLayoutPreset.Position3_Normal3_ObjectID:
            readView = this.vertexBufferReadViews[2].ShaderReadView; 
            return true;

            default:
            readView = null;
            return false;
          }
        }       
      }
      else 
      {
        // Custom layouts need one vertex buffer per input element, in the same order. With
        // elements POSITION, TEXCOORD, asking for "TEXCOORD" returns buffer 1.
        for(int i = 0; i < this.geometryLayout.Custom.InputElements.Length; i++) 
        {
          if(SemanticName == this.geometryLayout.Custom.InputElements[i].SemanticName)
          {
            readView = this.vertexBufferReadViews[i].ShaderReadView; 
            return true;
          }
        }
      }

      // Reached for semantic names not handled above, including "COLOR" on preset layouts, and for
      // custom layouts without a matching element.
      readView = null;
      return false;
    }

    /// <summary>
    /// Initialize a new instance of <see cref="QuadGeometry"/>.
    /// </summary>
    public QuadGeometry(GeometryLayout geometryLayout, IndexBufferReadView indexBufferReadView, BoundingBox? boundingBox, params VertexBufferReadView[] vertexBufferReadViews)
    {
      this.indexBufferReadView      = indexBufferReadView;
      // The params array is stored by reference, not copied.
      this.vertexBufferReadViews    = vertexBufferReadViews;
      this.geometryLayout           = geometryLayout;
      this.boundingBox              = boundingBox;
    }

    // represents an object space bounding box that may be present
    private BoundingBox? boundingBox;
    /// <summary>
    /// Null when no object-space bounds were supplied at creation.
    /// </summary>
    public BoundingBox? BoundingBox { get { return boundingBox; } }

  }

}
