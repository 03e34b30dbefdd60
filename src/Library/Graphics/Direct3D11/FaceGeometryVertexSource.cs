/*
 * Draws a spread of geometries one at a time. For each element it binds the index and vertex
 * attribute buffers as raw read views and attaches no input layout, so that the vertex shader
 * fetches the data itself. Self stores the spreads and the face-material buffer, and
 * CheckPixelMaterialOptions picks the shader options. Prepare loops over the longest spread,
 * rewriting one constant buffer per element, binding buffers, setting the world matrix and issuing
 * a draw, then detaches the read views after the loop.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Library.Graphics.Direct3D11
{
  [ServiceImporter]
  [ComVisible(false)]
  public class FaceGeometryVertexSource : IDirect3D11VertexSource
  {
    /// <summary>
    /// Per-element constants for constant buffer slot 1; the four 4-byte fields fill exactly one
    /// 16-byte register.
    /// </summary>
    public struct cbuf
    {
      public Vector2 textureTiling;
      public uint objectId;
      public int materialFrequency;
    }

    // Services

    Direct3D11GraphicsDevice graphicsDevice;

    // Resources

    DynamicConstantBuffer texTilingBuffer;

    FaceGeometryVertexFetchShaders vertexFetchShaders;

    // Parameters

    Spread<Geometry>    geometry;
    Spread<Matrix>      transform;
    Spread<Vector2>     textureTiling;
    /// <summary>
    /// Optional raw buffer bound at slot 6 when material ids are enabled.
    /// </summary>
    RawBufferReadView   faceMaterialBuffer;
    int                 materialFrequency;

    GeometryRendererOptions options;
    public FaceGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
    {
      if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

      this.graphicsDevice = graphicsDevice;

      texTilingBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuf>();

      vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FaceGeometryVertexFetchShaders>(
        SchaderCollectionStorage.Default);
    }

    [Operator(false)]
    [Metadata("flt.library.graphics.direct3d11.verterxsources.facegeometry", "FaceGeometryVertexSource", "Direct3D11", SubCategory = "",
      Author = "daldetro", Help = "")]
    public IDirect3D11VertexSource Self(Spread<Geometry> geometry, Spread<Matrix> transform, [Default(1, 1)] Spread<Vector2> textureTiling,
      RawBufferReadView faceMaterialBuffer, int materialFrequency = 1)
    {
      this.geometry = geometry;
      this.transform = transform;
      this.textureTiling = textureTiling;
      this.faceMaterialBuffer = faceMaterialBuffer;
      this.materialFrequency = materialFrequency;
      return this;
    }

    public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
    {
      var context = layerContext.GraphicsContext;

      // The loop count is the largest of the three spread counts; for example, 3 geometries, 1
      // transform and 1 tiling give 3 iterations.
      var count = SpreadUtilities.SpreadMax(geometry, transform, textureTiling);

      // The constant buffer is attached once and rewritten on each iteration, since each draw is
      // issued before the next write.
      context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
      cbuf constantBuffer = new cbuf();

      for (int i = 0; i < count; i++)
      {
        constantBuffer.textureTiling = textureTiling[i];
        // The object id is the element's index in the loop, so ids run 0, 1, 2 and so on.
        constantBuffer.objectId = (uint)i;
        constantBuffer.materialFrequency = materialFrequency;
        context.WriteConstantBuffer<cbuf>(texTilingBuffer, ref constantBuffer);

        Geometry geometry = this.geometry[i];

        RawBufferReadView indexBuffer;
        // Any missing buffer ends the whole loop with break, so that element and every later one
        // are skipped; the tessellation option does the same.
        if (options.TesselationEnabled || !geometry.TryGetIndexBufferReadView(out indexBuffer)) break;
        context.ResourceBindings.AttachBufferReadView(indexBuffer, 0, ResourceBindingStageFlags.Vertex);

        RawBufferReadView positionBuffer;
        if (!geometry.TryGetReadView("POSITION", out positionBuffer)) break;
        context.ResourceBindings.AttachBufferReadView(positionBuffer, 1, ResourceBindingStageFlags.Vertex);

        RawBufferReadView normalBuffer;
        if (!geometry.TryGetReadView("NORMAL", out normalBuffer)) break;
        context.ResourceBindings.AttachBufferReadView(normalBuffer, 2, ResourceBindingStageFlags.Vertex);

        // Texture-coordinate buffers, and tangent and binormal buffers, are needed only when the
        // chosen shader variant uses them.
        if (options.TexturingEnabled)
        {
          RawBufferReadView textcoordBuffer;
          if (!geometry.TryGetReadView("TEXCOORD", out textcoordBuffer)) break;
          context.ResourceBindings.AttachBufferReadView(textcoordBuffer, 3, ResourceBindingStageFlags.Vertex);
        }

        if (options.NormalMappingEnabled)
        {
          RawBufferReadView tangentBuffer;
          if (!geometry.TryGetReadView("TANGENT", out tangentBuffer)) break;
          context.ResourceBindings.AttachBufferReadView(tangentBuffer, 4, ResourceBindingStageFlags.Vertex);

          RawBufferReadView binormalBuffer;
          if (!geometry.TryGetReadView("BINORMAL", out binormalBuffer)) break;
          context.ResourceBindings.AttachBufferReadView(binormalBuffer, 5, ResourceBindingStageFlags.Vertex);
        }

        if(options.MaterialIdEnabled)
        {
          // If material ids are enabled but no face-material buffer was given, drawing stops here.
          if (faceMaterialBuffer == null) break;

          context.ResourceBindings.AttachBufferReadView(faceMaterialBuffer, 6, ResourceBindingStageFlags.Vertex);
        }

        var vertexfetcher = vertexFetchShaders.GetVertexfetcher(options);
        context.SetPipelineState(PipelineState.VSPS(vertexfetcher, pixelShader));

        layerContext.SetWorldMatrix(context, ref transform.GetSliceRef(i));
        // No input layout is attached; vertices come from the raw buffers bound above.
        context.AttachNullLayout(PrimitiveTopology.TriangleList);

        // When the index count lives in a GPU buffer, the draw arguments are read from
        // DispatchBuffer at IndexCountLocation; otherwise the CPU-side index count is passed to
        // DrawPoints.
        if (geometry.IndexBufferView.Value.IndicesView.IsInGpuBuffer)
        {
          context.DrawInstancedIndirect(geometry.IndexBufferView.Value.IndicesView.DispatchBuffer,
            geometry.IndexBufferView.Value.IndicesView.IndexCountLocation);
        }
        else
        {
          var renderCount = geometry.IndexBufferView.Value.IndicesView.IndexCount;
          context.DrawPoints(renderCount, 0);
        }
      }

      // Detaches the read views bound in the loop, also when the loop ended early by break.
      context.ResourceBindings.DetachResourceReadViews(0, 7, ResourceBindingStageFlags.Vertex);
    }

    /// <summary>
    /// Nothing to undo here, since Prepare already detaches its read views.
    /// </summary>
    public void Clean(RenderLayerContext layerContext)
    {
    }

    /// <summary>
    /// Here tangents and material ids are optional, so the match result can turn on normal mapping
    /// and the face-material buffer.
    /// </summary>
    public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
    {
      var vertexOptions = new VertexSourceOptions()
      {
        NormalVector = FeatureRequirement.Required,
        TangentSpace = FeatureRequirement.Optional,
        TextureCoordinates = FeatureRequirement.Optional,
        VertexColor = FeatureRequirement.Disabled,
        WorldPosition = FeatureRequirement.Required,
        ObjectId = FeatureRequirement.Optional,
        MaterialId = FeatureRequirement.Optional,
      };

      var result_val = RenderPipelineUtilities.TryMatchPipeline(ref vertexOptions, ref pixelMaterialOptions, out result);

      options.DepthOnlyRendering = false;
      options.TexturingEnabled = result.TextureCoordinates;
      options.NormalMappingEnabled = result.TangentSpace;
      options.ShadingModel = pixelMaterialOptions.ShadingModel;
      options.TesselationEnabled = false;
      options.ObjectIdEnabled = result.ObjectId;
      options.MaterialIdEnabled = result.MaterialId;

      return result_val;
    }

    /// <summary>
    /// Releases the shader collection and the constant buffer that the constructor created.
    /// </summary>
    public void Dispose()
    {
      graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);

      Utilities.SafeDispose(ref texTilingBuffer);
    }
  }
}
