/*
 * Turns one geometry into a row of copies drawn with a single instanced call, where each copy is
 * placed, scaled and normalized in the vertex shader from per-draw parameters. Self stores the
 * parameters and packs them into two constant-buffer structs. CheckPixelMaterialOptions picks the
 * shader options. Prepare uploads the structs, binds the 1D textures and a scale-rate buffer to
 * vertex-stage slots, draws and unbinds. Prepare chooses its shaders from the options that
 * CheckPixelMaterialOptions last set, so that call must come first for the shader variant to match
 * the pixel material.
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
  public class CurveRepeatGeometryVertexSource : IDirect3D11VertexSource
  {
    /// <summary>
    /// Vertex-shader constants written to constant buffer slot 0. Each Vector3 is followed by a
    /// float so that the pair fills one 16-byte register under HLSL cbuffer packing, and reordering
    /// the fields would shift what the shader reads.
    /// </summary>
    public struct cbufferdata
    {
      public Vector3 initialPosition;
      public float instanceStep;
      public Vector3 moveDirection;
      public float moveFactor;
      public Vector3 initialScaling;
      public float scalingFactor;
      public Vector3 normalizeMask;
      public float normalizeFactor;
      public Vector3 uniformAxis;
      public float normalizeRadius;
      /// <summary>
      /// isScaleUniform and isMoveUniform are 1 when the matching scale or shift texture has a
      /// single channel, and 0 otherwise.
      /// </summary>
      public int isScaleUniform;
      public int isMoveUniform;
      public int scaleStepRateElementCount;
    }

    public struct cbuffertiling
    {
      public Vector2 textureTiling;
      public int objectId;
    }

    // Services

    Direct3D11GraphicsDevice graphicsDevice;

    // Resources

    DynamicConstantBuffer texTilingBuffer;
    DynamicConstantBuffer dataBuffer;

    CurveRepeaterVertexFetchShaders shaders;

    // Parameters

    Geometry            geometry;
    Matrix              worldTransform;
    int                 instanceCount;
    cbuffertiling       tiling;
    cbufferdata         data;
    Texture1dReadView   shiftTexture;
    Texture1dReadView   scaleTexture;
    Texture1dReadView   normalizeFactorTexture;
    /// <summary>
    /// Optional per-instance scale rates bound at read-view slot 3; when this is null,
    /// defaultScaleRate is bound in its place.
    /// </summary>
    StructuredBufferReadView scaleInstanceRate;
    /// <summary>
    /// Read view of a one-element buffer holding (1,1,1), built once in the constructor.
    /// </summary>
    StructuredBufferReadView defaultScaleRate;

    GeometryRendererOptions options;

    public CurveRepeatGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
    {
      if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

      this.graphicsDevice = graphicsDevice;

      texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffertiling>();
      dataBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbufferdata>();

      shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CurveRepeaterVertexFetchShaders>(
        SchaderCollectionStorage.Default);

      // Builds the fallback scale-rate view so that Prepare has something to bind at slot 3 when
      // no per-instance rates are given.
      using (var scaleBuffer = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(new[] { Vector3.One }))
      {
        defaultScaleRate = scaleBuffer.AcquireReadView();
      }

    }

    /// <summary>
    /// Stores the parameters for the next Prepare and returns this same instance. Nothing is
    /// uploaded to the GPU here.
    /// </summary>
    [Operator(false)]
    [Metadata("flt.library.graphics.direct3d11.verterxsources.curverepeatgeometry", "CurveRepeatGeometry", "Direct3D11", SubCategory = "VertexSource",
      Author = "daldetro", Help = "")]
    public IDirect3D11VertexSource Self(Geometry geometry, Matrix worldTransform, [Default(4)]int instanceCount,
      Vector3 initialPosition, [Default(0, 1, 0)] Vector3 moveDirection, [Default(1f)] float moveFactor,
      [Default(1, 1, 1)] Vector3 initialScaling, [Default(1f)] float scalingFactor,
      [Default(1, 0, 1)] Vector3 normalizeMask, [Default(1f)] float normalizeRadius,
      [Default(0f)] float normalizeFactor,
      [Default(1, 0, 1)]  Vector3 uniformAxis,
      Texture1dReadView shiftTextureView, Texture1dReadView scaleTextureView,
      Texture1dReadView normalizedFactorTextureView,
      StructuredBufferReadView scaleInstanceRateView,
      [Default(1, 1)] Vector2 textureTiling, int startObjectId)
    {
      this.geometry = geometry;
      this.worldTransform = worldTransform;
      this.instanceCount = instanceCount;

      shiftTexture = shiftTextureView;
      scaleTexture = scaleTextureView;
      normalizeFactorTexture = normalizedFactorTextureView;

      // The uniform flags change only when a texture is given; with a null texture, a flag keeps
      // its value from an earlier call.
      if (scaleTexture != null)
        data.isScaleUniform = scaleTexture.Format.IsSingleChannel() ? 1 : 0;
      if (shiftTexture != null)
        data.isMoveUniform = shiftTexture.Format.IsSingleChannel() ? 1 : 0;

      this.scaleInstanceRate = scaleInstanceRateView;

      // With the default instanceCount of 4, each instance steps by 0.25.
      data.instanceStep = 1f / instanceCount;

      data.initialPosition = initialPosition;
      data.moveDirection = moveDirection;
      data.moveFactor = moveFactor;

      data.initialScaling = initialScaling;
      data.scalingFactor = scalingFactor;

      data.normalizeMask = normalizeMask;
      data.normalizeFactor = normalizeFactor;
      data.uniformAxis = uniformAxis;
      data.normalizeRadius = normalizeRadius;

      tiling.textureTiling = textureTiling;
      tiling.objectId = startObjectId;

      // An element count of 1 matches the one-element default buffer that Prepare binds when no
      // rate view is given.
      if (scaleInstanceRate != null)
        data.scaleStepRateElementCount = scaleInstanceRate.ElementCount;
      else
        data.scaleStepRateElementCount = 1;

      return this;
    }


    public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
    {
      var context = layerContext.GraphicsContext;

      // Both constant buffers are rewritten on every Prepare, so values set by Self take effect on
      // the next draw.
      context.WriteConstantBuffer<cbufferdata>(dataBuffer, data);
      context.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Vertex);


      context.WriteConstantBuffer<cbuffertiling>(texTilingBuffer, tiling);
      context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

      // The shift, scale and normalize-factor textures go to vertex read-view slots 0, 1 and 2.
      layerContext.GraphicsContext.ResourceBindings.AttachTextureReadView(shiftTexture, 0, ResourceBindingStageFlags.Vertex);
      layerContext.GraphicsContext.ResourceBindings.AttachTextureReadView(scaleTexture, 1, ResourceBindingStageFlags.Vertex);
      layerContext.GraphicsContext.ResourceBindings.AttachTextureReadView(normalizeFactorTexture, 2, ResourceBindingStageFlags.Vertex);

      if (scaleInstanceRate != null)
        layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(scaleInstanceRate, 3, ResourceBindingStageFlags.Vertex);
      else
        layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(defaultScaleRate, 3, ResourceBindingStageFlags.Vertex);

      // The binding context of the chosen shader variant lets TryAttachGeometry bind the
      // geometry's vertex data. If attaching fails, nothing is drawn, but the read views are still
      // detached below.
      var bindingContext = shaders.GetBindingContext(options);
      bool validData = context.TryAttachGeometry(geometry, bindingContext);


      if (validData)
      {
        var vertexfetcher = shaders.GetVertexfetcher(options);
        context.SetPipelineState(PipelineState.VSPS(vertexfetcher, pixelShader));
        layerContext.SetWorldMatrix(context, ref worldTransform);
        geometry.DrawInstanced(context, instanceCount);
      }

      // Read views are detached whether or not a draw happened, so later passes don't find these
      // textures and this buffer on the vertex stage.
      layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex);
    }

    /// <summary>
    /// Only unbinds vertex read-view slot 0; Prepare has already detached its views.
    /// </summary>
    public void Clean(RenderLayerContext layerContext)
    {
      layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
    }

    /// <summary>
    /// Declares that normals and world positions are required, texture coordinates and object ids
    /// are optional, and tangents and vertex colors are disabled, then matches this against the
    /// pixel material. The result sets the options that Prepare uses; depth-only and tessellation
    /// are always off.
    /// </summary>
    public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
    {
      var vertexOptions = new VertexSourceOptions()
      {
        NormalVector = FeatureRequirement.Required,
        TangentSpace = FeatureRequirement.Disabled,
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
      options.TesselationEnabled = false;
      options.ObjectIdEnabled = result.ObjectId;

      return result_val;
    }


    /// <summary>
    /// Releases the shader collection back to its factory and disposes the buffers and view that
    /// the constructor created.
    /// </summary>
    public void Dispose()
    {
      graphicsDevice.ShaderCollectionFactory.Release(shaders);

      Utilities.SafeDispose(ref texTilingBuffer);
      Utilities.SafeDispose(ref dataBuffer);
      Utilities.SafeDispose(ref defaultScaleRate);
    }
  }
}
