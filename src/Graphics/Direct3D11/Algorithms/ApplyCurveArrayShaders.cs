/*
 * Compiles the CS_Apply_Array entry point of the curve effect three times, differing only in the
 * DATATYPE macro, and exposes each result through a property so callers can pick the variant that
 * fits their buffer's element type. Dispose releases every variant.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Apply Curve Array", SchaderCollectionStorage.PreferShared)]
	[ComVisible(false)]
	public class ApplyCurveArrayShaders : IDisposable
	{
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/ApplyCurve.fx", "CS_Apply_Array",
			ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource csfloat;
			
		/// <summary>
		/// Same file and entry point as csfloat, which sets no DATATYPE macro; this variant defines
		/// it as float2.
		/// </summary>
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/ApplyCurve.fx", "CS_Apply_Array",
			ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float2")]
		private ComputeShaderResource csfloat2;
		
		[ShaderDescriptor(Consts.BaseAlgorithmPath + "/buffers/processors/ApplyCurve.fx", "CS_Apply_Array",
			ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float4")]
		private ComputeShaderResource csfloat4;



		public ComputeShaderResource CS1D { get { return csfloat; } }

		public ComputeShaderResource CS2D { get { return csfloat2; } }
		
		public ComputeShaderResource CS4D { get { return csfloat4; } }



		public void Dispose()
		{
			Utilities.SafeDispose(ref csfloat);

			Utilities.SafeDispose(ref csfloat2);
			
			Utilities.SafeDispose(ref csfloat4);
		}
	}
}
