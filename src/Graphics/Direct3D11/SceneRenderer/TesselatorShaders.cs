/*
 * Holds hull and domain shader pairs for three tessellation styles (flat, Phong and PN) and hands
 * them out by TesselationMode. Callers can ask for both shaders in one call or for each one
 * separately. All three lookups treat any mode other than Phong or PlaneNormal as flat. This class
 * has no constructor or device field, and Dispose disposes all six shaders.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
	/// <summary>
	/// All shaders required for tesselation
	/// </summary>
	[ShaderCollection("Tesselators", SchaderCollectionStorage.PreferShared), ComVisible(false)]
	public class TesselatorShaders :
		IDisposable
	{
		const string effectPath = "/fx/scene/tesselation/";

		[ShaderDescriptor(effectPath + "FlatTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
		protected HullShaderResource hs_flat;

		[ShaderDescriptor(effectPath + "FlatTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
		protected DomainShaderResource ds_flat;


		[ShaderDescriptor(effectPath + "PhongTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
		protected HullShaderResource hs_phong;

		[ShaderDescriptor(effectPath + "PhongTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
		protected DomainShaderResource ds_phong;


		[ShaderDescriptor(effectPath + "PNTesselation.fx", "HS", ShaderByteCodeType.HullShader)]
		protected HullShaderResource hs_pn;

		[ShaderDescriptor(effectPath + "PNTesselation.fx", "DS", ShaderByteCodeType.DomainShader)]
		protected DomainShaderResource ds_pn;

		// 
		//  HullShader
		//

		/// <summary>
		/// Get all tesselation related resources at once
		/// </summary>
		public void GetPipeline_Tesselation(SeldaVik.Core.Graphics.TesselationMode tesselationMode, out HullShaderResource hullShader, out DomainShaderResource domainShader)
		{
			// The flat pair is assigned first, so both out parameters are always set. The branches
			// below only replace them for Phong or PlaneNormal.
			hullShader = this.hs_flat;
			domainShader = this.ds_flat;
			if (tesselationMode == SeldaVik.Core.Graphics.TesselationMode.Phong)
			{
				hullShader = this.hs_phong;
				domainShader = this.ds_phong;
			}
			else if (tesselationMode == SeldaVik.Core.Graphics.TesselationMode.PlaneNormal)
			{
				hullShader = this.hs_pn;
				domainShader = this.ds_pn;
			}
		}

		/// <summary>
		/// Get HullShader based on tesselation mode
		/// </summary>
		public HullShaderResource GetHullShader(SeldaVik.Core.Graphics.TesselationMode tesselationMode)
		{
			// This uses the same mode-to-shader mapping as GetPipeline_Tesselation. Any mode other
			// than Phong or PlaneNormal falls through to hs_flat.
			if (tesselationMode == SeldaVik.Core.Graphics.TesselationMode.Phong)
				return this.hs_phong;

			else if (tesselationMode == SeldaVik.Core.Graphics.TesselationMode.PlaneNormal)
				return this.hs_pn;

			return this.hs_flat;
		}

		/// <summary>
		/// Get domain shader based on tesselation mode
		/// </summary>
		public DomainShaderResource GetDomainShader(SeldaVik.Core.Graphics.TesselationMode tesselationMode)
		{
			// This matches GetHullShader branch for branch, so calling both with one mode gives a
			// consistent hull/domain pair.
			if (tesselationMode == SeldaVik.Core.Graphics.TesselationMode.Phong)
			{
				return this.ds_phong;
			}
			else if (tesselationMode == SeldaVik.Core.Graphics.TesselationMode.PlaneNormal)
			{
				return this.ds_pn;
			}

			return this.ds_flat;
		}

		public void Dispose()
		{
			// Hull shaders are disposed first, then domain shaders, each by ref.
			Utilities.SafeDispose(ref this.hs_flat);
			Utilities.SafeDispose(ref this.hs_phong);
			Utilities.SafeDispose(ref this.hs_pn);

			Utilities.SafeDispose(ref this.ds_flat);
			Utilities.SafeDispose(ref this.ds_phong);
			Utilities.SafeDispose(ref this.ds_pn);
		}
	}
}
