using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Counts the work done by each pipeline stage between begin and end
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PipelineStatisticsQuery : IDisposable
	{
		private Query query;

		public PipelineStatisticsQuery(Device device)
		{
			this.query = new Query(device, new QueryDescription { Type = QueryType.PipelineStatistics });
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
		/// Reads the statistics without waiting; false while the GPU has not finished
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out QueryDataPipelineStatistics result)
		{
			return deviceContext.GetData(this.query, AsynchronousFlags.DoNotFlush, out result);
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref this.query);
		}
	}
}
