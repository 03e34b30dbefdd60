/*
 * Bundles a vertex shader with its geometry binding context as public fields filled from outside,
 * so one Dispose call releases both.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class VertexShaderWithBindingContext : IDisposable
	{
		public VertexShaderResource VertexShader;
		
		public GeometryBindingContext BindingContext;
		
		public void Dispose()
		{
			Utilities.SafeDispose( ref this.VertexShader );
			Utilities.SafeDispose( ref this.BindingContext );
		}
	}
}
