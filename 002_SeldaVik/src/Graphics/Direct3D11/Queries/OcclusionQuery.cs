using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Counts the samples that pass the depth and stencil tests between begin and end
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OcclusionQuery : IDisposable
	{
		private Query query;

		public OcclusionQuery(Device device)
		{
			this.query = new Query(device, new QueryDescription { Type = QueryType.Occlusion });
		}

		public void Begin(DeviceContext deviceContext)
		{
			deviceContext.Begin(this.query);
		}

		public void End(DeviceContext deviceContext)
		{
			deviceContext.End(this.query);
		}

		/// <summary>
		/// Reads the sample count without waiting; false while the GPU has not finished
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out long result)
		{
			return deviceContext.GetData(this.query, AsynchronousFlags.DoNotFlush, out result);
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref this.query);
		}
	}
}
