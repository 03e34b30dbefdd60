/*
 * Defines shader collections that choose precompiled shader permutations for instanced geometry
 * and for spline rendering. Each array field holds the permutations described by its
 * ShaderBoolMacro attributes, and the getters turn renderer option flags into a bit-packed index
 * into that array. The instanced collections hand out a vertex shader and its matching binding
 * context through IGeometryVertexFetcher. The spline collection assembles a full PipelineState
 * from a shared vertex and hull shader, one domain shader variant and one geometry shader variant.
 * Each Dispose releases all of its class's shader fields.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
	using SeldaVik.Graphics.Direct3D11;

    /// <summary>
    /// Vertex fetch shaders for instanced geometry, in four vertex layouts. Each array is indexed 0
    /// to 7 by ObjectIdEnabled (4), SourceProvidesSize (2) and SourceProvidesColor (1), which is
    /// the same order as the three ShaderBoolMacro attributes.
    /// </summary>
    [ShaderCollection("Instanced geometry fetch", SchaderCollectionStorage.PreferShared)]
    [ComVisible(false)]
    public class InstancedGeometryVertexFetchShaders : IGeometryVertexFetcher, IDisposable
    {
	    [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
    	protected VertexShaderWithBindingContext[] vs_posNorm;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS_Textured", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
    	protected VertexShaderWithBindingContext[] vs_posNormUv;

        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS_TexturedTangent", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
    	protected VertexShaderWithBindingContext[] vs_posNormUvTangent;

        /// <summary>
        /// The tessellation variant, chosen ahead of every other layout whenever TesselationEnabled
        /// is set.
        /// </summary>
        [ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS_TexturedTangent_Tesselation", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_SIZE", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
    	protected VertexShaderWithBindingContext[] vs_posNormUvTangentTessel;
	
        /// <summary>
        /// The index and layout choice must match GetVertexfetcher exactly, or the returned binding
        /// context would describe a different shader than the one bound. Example: object id and
        /// color on and size off gives stage 4 + 1 = 5; with texturing on but normal mapping off,
        /// the result comes from vs_posNormUv[5].
        /// </summary>
        public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
        {
            int stage = 0;
            if (rendererOptions.ObjectIdEnabled)
                stage += 4;
            if (rendererOptions.SourceProvidesSize)
                stage += 2;
            if (rendererOptions.SourceProvidesColor)
                stage += 1;
            // Layout precedence is tessellation first, then texturing with normal mapping, then
            // texturing alone; normal mapping without texturing falls through to the
            // position/normal layout.
            if (rendererOptions.TesselationEnabled)
                return vs_posNormUvTangentTessel[stage].BindingContext;
            else if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
                return vs_posNormUvTangent[stage].BindingContext;
            else if (rendererOptions.TexturingEnabled)
                return vs_posNormUv[stage].BindingContext;
            return vs_posNorm[stage].BindingContext;
        }
	    /// <summary>
	    /// Mirrors GetBindingContext step for step, but returns the vertex shader from the same
	    /// array slot.
	    /// </summary>
	    public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
	    {
		    int stage = 0;
		    if (rendererOptions.ObjectIdEnabled)
			    stage += 4;
		    if (rendererOptions.SourceProvidesSize)
			    stage += 2;
		    if (rendererOptions.SourceProvidesColor)
			    stage += 1;
		    if (rendererOptions.TesselationEnabled)
			    return vs_posNormUvTangentTessel[stage].VertexShader;
		    else if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
			    return vs_posNormUvTangent[stage].VertexShader;
		    else if (rendererOptions.TexturingEnabled)
			    return vs_posNormUv[stage].VertexShader;
		    return vs_posNorm[stage].VertexShader;
	    }
		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNorm);
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNormUv);
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNormUvTangent);
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNormUvTangentTessel);
		}
    }
	

	/// <summary>
	/// Spline pipeline pieces: one vertex shader and one hull shader shared by every pipeline,
	/// three domain shader families that differ only in SPLINE_FETCH_MODE (unset, 1 or 2), and a
	/// tube-extruding geometry shader.
	/// </summary>
	[ShaderCollection("Spline vertex fetch", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class SplineVertexFetchShaders : IDisposable
	{
		[ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", EntryPoint="VS", Type= ShaderByteCodeType.VertexShader)]
		protected VertexShaderResource vs;

		[ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", EntryPoint="HS", Type= ShaderByteCodeType.HullShader)]
		protected HullShaderResource hs;

		/// <summary>
		/// Domain shader permutations indexed 0 to 31. The bit weights used by the GetPipeline
		/// methods (radius buffer 16, texturing 8, object id 4, fetchRadius 2, color 1) run in the
		/// same order as the five ShaderBoolMacro attributes, first attribute highest.
		/// </summary>
		[ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", EntryPoint="DS", Type= ShaderByteCodeType.DomainShader)]
			[ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("FETCH_RADIUS_1D", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
		protected DomainShaderResource[] ds_grid_fixed;
		
		[ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", EntryPoint="DS", Type= ShaderByteCodeType.DomainShader)]
			[ShaderMacro("SPLINE_FETCH_MODE", "1")]
			[ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("FETCH_RADIUS_1D", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
		protected DomainShaderResource[] ds_offset;

		[ShaderDescriptor("/fx/scene/vertexfetch/SplineGeometryFetch.fx", EntryPoint="DS", Type= ShaderByteCodeType.DomainShader)]
			[ShaderMacro("SPLINE_FETCH_MODE", "2")]
			[ShaderBoolMacro("ENABLE_RADIUS", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("FETCH_RADIUS_1D", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
		protected DomainShaderResource[] ds_grid_count;

		/// <summary>
		/// Geometry shader permutations indexed 0 to 7 by texturing (4), object id (2) and color
		/// (1), matching its three macros. It has no radius flags, so the same entry serves every
		/// radius setting.
		/// </summary>
		[ShaderDescriptor("/fx/base/GS/ExtrudeTube.fx", EntryPoint="GS", Type= ShaderByteCodeType.GeometryShader)]
			[ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
		protected GeometryShaderResource[] gs;

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref vs);
			SeldaVik.Core.Utilities.SafeDispose(ref hs);
			SeldaVik.Core.Utilities.SafeDisposeAll(ds_grid_fixed);
			SeldaVik.Core.Utilities.SafeDisposeAll(ds_offset);
			SeldaVik.Core.Utilities.SafeDisposeAll(ds_grid_count);
			SeldaVik.Core.Utilities.SafeDisposeAll(gs);
		}
		/// <summary>
		/// radiusBuffer and fetchRadius come from the caller, and the other bits come from
		/// rendererOptions. Example: texturing and color on with everything else off gives ds_stage
		/// 8 + 1 = 9 and gs_stage 4 + 1 = 5.
		/// </summary>
		public PipelineState GetPipeline_Grid_Fixed(bool radiusBuffer, bool fetchRadius, GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
		{
			int ds_stage = 0;
			if (radiusBuffer)
				ds_stage += 16;
			if (rendererOptions.TexturingEnabled)
				ds_stage += 8;
			if (rendererOptions.ObjectIdEnabled)
				ds_stage += 4;
			if (fetchRadius)
				ds_stage += 2;
			if (rendererOptions.SourceProvidesColor)
				ds_stage += 1;
			int gs_stage = 0;
			if (rendererOptions.TexturingEnabled)
				gs_stage += 4;
			if (rendererOptions.ObjectIdEnabled)
				gs_stage += 2;
			if (rendererOptions.SourceProvidesColor)
				gs_stage += 1;
			// A new PipelineState is built on every call. The bit packing must stay identical in
			// all three GetPipeline methods so that each flag selects the same macro.
			return new PipelineState(vs, hs, ds_grid_fixed[ds_stage], gs[gs_stage], pixelShader);
		}
		/// <summary>
		/// Uses the same packing as GetPipeline_Grid_Fixed, but picks from the SPLINE_FETCH_MODE 1
		/// domain shaders.
		/// </summary>
		public PipelineState GetPipeline_Offset(bool radiusBuffer, bool fetchRadius, GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
		{
			int ds_stage = 0;
			if (radiusBuffer)
				ds_stage += 16;
			if (rendererOptions.TexturingEnabled)
				ds_stage += 8;
			if (rendererOptions.ObjectIdEnabled)
				ds_stage += 4;
			if (fetchRadius)
				ds_stage += 2;
			if (rendererOptions.SourceProvidesColor)
				ds_stage += 1;
			int gs_stage = 0;
			if (rendererOptions.TexturingEnabled)
				gs_stage += 4;
			if (rendererOptions.ObjectIdEnabled)
				gs_stage += 2;
			if (rendererOptions.SourceProvidesColor)
				gs_stage += 1;
			return new PipelineState(vs, hs, ds_offset[ds_stage], gs[gs_stage], pixelShader);
		}
		/// <summary>
		/// Uses the same packing again, but picks from the SPLINE_FETCH_MODE 2 domain shaders.
		/// </summary>
		public PipelineState GetPipeline_Grid_Count(bool radiusBuffer, bool fetchRadius, GeometryRendererOptions rendererOptions, PixelShaderResource pixelShader)
		{
			int ds_stage = 0;
			if (radiusBuffer)
				ds_stage += 16;
			if (rendererOptions.TexturingEnabled)
				ds_stage += 8;
			if (rendererOptions.ObjectIdEnabled)
				ds_stage += 4;
			if (fetchRadius)
				ds_stage += 2;
			if (rendererOptions.SourceProvidesColor)
				ds_stage += 1;
			int gs_stage = 0;
			if (rendererOptions.TexturingEnabled)
				gs_stage += 4;
			if (rendererOptions.ObjectIdEnabled)
				gs_stage += 2;
			if (rendererOptions.SourceProvidesColor)
				gs_stage += 1;
			return new PipelineState(vs, hs, ds_grid_count[ds_stage], gs[gs_stage], pixelShader);
		}
	}

	/// <summary>
	/// Works like InstancedGeometryVertexFetchShaders, but its shaders are built with
	/// BUFFER_DATA_MODE 0 and no ENABLE_SIZE macro. As a result, SourceProvidesSize is ignored and
	/// each array is indexed 0 to 3.
	/// </summary>
	[ShaderCollection("Instanced geometry fetch", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class WorldInstancedGeometryVertexFetchShaders : IGeometryVertexFetcher, IDisposable
	{
		protected Direct3D11GraphicsDevice graphicsDevice;

		[ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderMacro("BUFFER_DATA_MODE", "0")]
		protected VertexShaderWithBindingContext[] vs_posNorm;

		[ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS_Textured", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderMacro("BUFFER_DATA_MODE", "0")]
		protected VertexShaderWithBindingContext[] vs_posNormUv;

		[ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS_TexturedTangent", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderMacro("BUFFER_DATA_MODE", "0")]
		protected VertexShaderWithBindingContext[] vs_posNormUvTangent;

		[ShaderDescriptor("/fx/scene/vertexfetch/InstancedGeometryFetch.fx", EntryPoint="VS_TexturedTangent_Tesselation", Type=ShaderByteCodeType.VertexShader)]
			[ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderBoolMacro("ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
			[ShaderMacro("BUFFER_DATA_MODE", "0")]
		protected VertexShaderWithBindingContext[] vs_posNormUvTangentTessel;
	
		
		/// <summary>
		/// The index is ObjectIdEnabled (2) plus SourceProvidesColor (1); for example, object id
		/// without color gives 2. Layout precedence matches the other instanced collection, and
		/// this index must stay in step with GetVertexfetcher.
		/// </summary>
		public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
		{
			int stage = 0;
			if (rendererOptions.ObjectIdEnabled)
				stage += 2;
			if (rendererOptions.SourceProvidesColor)
				stage += 1;
			if (rendererOptions.TesselationEnabled)
				return vs_posNormUvTangentTessel[stage].BindingContext;
			else if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
				return vs_posNormUvTangent[stage].BindingContext;
			else if (rendererOptions.TexturingEnabled)
				return vs_posNormUv[stage].BindingContext;
			return vs_posNorm[stage].BindingContext;
		}
		/// <summary>
		/// Uses the same index and precedence as GetBindingContext, but returns the shader rather
		/// than its binding context.
		/// </summary>
		public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
		{
			int stage = 0;
			if (rendererOptions.ObjectIdEnabled)
				stage += 2;
			if (rendererOptions.SourceProvidesColor)
				stage += 1;
			if (rendererOptions.TesselationEnabled)
				return vs_posNormUvTangentTessel[stage].VertexShader;
			else if (rendererOptions.TexturingEnabled && rendererOptions.NormalMappingEnabled)
				return vs_posNormUvTangent[stage].VertexShader;
			else if (rendererOptions.TexturingEnabled)
				return vs_posNormUv[stage].VertexShader;
			return vs_posNorm[stage].VertexShader;
		}
		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNorm);
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNormUv);
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNormUvTangent);
			SeldaVik.Core.Utilities.SafeDisposeAll(vs_posNormUvTangentTessel);
		}
	}
}
