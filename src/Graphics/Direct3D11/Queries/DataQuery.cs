using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// A query begun and ended around GPU work, whose result is read as T
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class DataQuery<T> : IDisposable where T : struct
	{
		private Query query;

		protected DataQuery(Device device, QueryType type)
		{
			this.query = new Query(device, new QueryDescription { Type = type });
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
		/// Reads the result without waiting; false while the GPU has not finished
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out T result)
		{
			return deviceContext.GetData(this.query, AsynchronousFlags.DoNotFlush, out result);
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref this.query);
		}
	}
}
