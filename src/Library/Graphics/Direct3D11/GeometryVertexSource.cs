/*
 * Draws each slice of a set of geometries with its own world matrix and texture tiling through a
 * Direct3D 11 vertex-fetch shader. CheckPixelMaterialOptions matches this source's vertex features
 * against the pixel material and stores the resulting options. Prepare reads those options to pick
 * the binding context and vertex fetcher, so it must run after CheckPixelMaterialOptions. Self
 * only stores the spreads, and Prepare rewrites one constant buffer at slot 1 before each slice's
 * draw.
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
using System;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Library.Graphics.Direct3D11
{
  [ServiceImporter]
  [ComVisible(false)]
  public class GeometryVertexSource : IDirect3D11VertexSource
  {
    /// <summary>
    /// Written per slice into the constant buffer at slot 1, so field order and types must match
    /// the shader's layout.
    /// </summary>
    public struct cbuf
    {
      public Vector2 textureTiling;
      public uint objectId;
    }



    // Services

    Direct3D11GraphicsDevice graphicsDevice;

    // Resources

    DynamicConstantBuffer texTilingBuffer;

    /// <summary>
    /// Shader variants are looked up by the options below; the collection is released in Dispose.
    /// </summary>
    GeometryVertexFetchShaders vertexFetchShaders;

    // Parameters

    Spread<Geometry> geometry;
    Spread<Matrix> transform;
    Spread<Vector2> textureTiling;

    /// <summary>
    /// Filled only by CheckPixelMaterialOptions; until that runs, Prepare uses default values.
    /// </summary>
    GeometryRendererOptions options;

    /// <summary>
    /// Creates the constant buffer and the shader collection, which Dispose later releases.
    /// </summary>
    public GeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
    {
      if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

      this.graphicsDevice = graphicsDevice;

      texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuf>();

      vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryVertexFetchShaders>(
        SchaderCollectionStorage.Default);
    }


    /// <summary>
    /// Stores the spreads as given and returns this instance; nothing is validated until Prepare.
    /// </summary>
    [Operator(false)]
    [Metadata("flt.library.graphics.direct3d11.verterxsources.singlegeometry", "GeometryVertexSource", "Direct3D11", SubCategory = "",
      Author = "daldetro", Help = "")]
    public IDirect3D11VertexSource Self(Spread<Geometry> geometry, Spread<Matrix> transform, [Default(1, 1)] Spread<Vector2> textureTiling)
    {
      this.geometry = geometry;
      this.transform = transform;
      this.textureTiling = textureTiling;
      return this;
    }

    public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
    {
      var context = layerContext.GraphicsContext;

      // The longest spread sets the count, with shorter spreads read for indices past their
      // length.
      var count = SpreadUtilities.SpreadMax(geometry, transform, textureTiling);

      // Bound once before the loop; each write below updates this same buffer, so every draw sees
      // its own slice's tiling and id.
      context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

      // Binding context is taken once per Prepare from the options set by
      // CheckPixelMaterialOptions.
      var bindingContext = vertexFetchShaders.GetBindingContext(options);
      cbuf constantBuffer = new cbuf();

      for (int i = 0; i < count; i++)
      {
        constantBuffer.textureTiling = textureTiling[i];
        // Object id is the slice index, restarting at 0 on each Prepare.
        constantBuffer.objectId = (uint)i;

        context.WriteConstantBuffer<cbuf>(texTilingBuffer, ref constantBuffer);

        // A false result means this slice's geometry could not be attached with the current
        // binding context.
        bool validData = context.TryAttachGeometry(geometry[i], bindingContext);

        // A slice whose geometry cannot be attached is skipped and the rest still draw.
        if (!validData) continue;

        // Looked up with the same options on every iteration, so each slice gets the same shader
        // variant.
        var vertexfetcher = vertexFetchShaders.GetVertexfetcher(options);
        context.SetPipelineState(PipelineState.VSPS(vertexfetcher, pixelShader));

        layerContext.SetWorldMatrix(context, ref transform.GetSliceRef(i));
        // Drawn once per slice without instancing.
        geometry[i].Draw(context);
      }
    }


    public void Clean(RenderLayerContext layerContext)
    {
    }

    /// <summary>
    /// Options are stored even when TryMatchPipeline fails, and its result is returned unchanged.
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
      };

      var result_val = RenderPipelineUtilities.TryMatchPipeline(ref vertexOptions, ref pixelMaterialOptions, out result);

      options.DepthOnlyRendering = false;
      options.TexturingEnabled = result.TextureCoordinates;
      options.NormalMappingEnabled = result.TangentSpace;
      options.ShadingModel = pixelMaterialOptions.ShadingModel;
      // Tessellation and depth-only rendering are never enabled for this source.
      options.TesselationEnabled = false;
      options.ObjectIdEnabled = result.ObjectId;

      return result_val;
    }

    public void Dispose()
    {
      // Released through the factory that created it.
      graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);

      Utilities.SafeDispose(ref texTilingBuffer);
    }
  }
}
