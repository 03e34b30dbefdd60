using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Measures the GPU time between begin and end with two timestamps inside a disjoint query
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SingleTimeRangeQuery : IDisposable
	{
		private DisjointQuery disjoint;
		private TimestampQuery start;
		private TimestampQuery end;

		public SingleTimeRangeQuery(Device device)
		{
			this.disjoint = new DisjointQuery(device);
			this.start = new TimestampQuery(device);
			this.end = new TimestampQuery(device);
		}

		public void Begin(DeviceContext deviceContext)
		{
			deviceContext.Begin(this.disjoint);
			deviceContext.End(this.start);
		}

		public void End(DeviceContext deviceContext)
		{
			deviceContext.End(this.end);
			deviceContext.End(this.disjoint);
		}

		/// <summary>
		/// Reads both counters as milliseconds; false while the GPU has not finished or when the
		/// counter was disjoint
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out double startTime, out double endTime)
		{
			startTime = 0.0;
			endTime = 0.0;

			QueryDataTimestampDisjoint disjointData;
			long startTicks, endTicks;
			if (!this.disjoint.TryGetData(deviceContext, out disjointData)
				|| !this.start.TryGetData(deviceContext, out startTicks)
				|| !this.end.TryGetData(deviceContext, out endTicks))
				return false;

			if (disjointData.Disjoint || disjointData.Frequency == 0)
				return false;

			startTime = startTicks * 1000.0 / disjointData.Frequency;
			endTime = endTicks * 1000.0 / disjointData.Frequency;
			return true;
		}

		/// <summary>
		/// Reads the time elapsed between begin and end
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out TimeSpan result)
		{
			double startTime, endTime;
			if (TryGetData(deviceContext, out startTime, out endTime))
			{
				result = TimeSpan.FromMilliseconds(endTime - startTime);
				return true;
			}
			result = TimeSpan.Zero;
			return false;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref this.disjoint);
			SeldaVik.Core.Utilities.SafeDispose(ref this.start);
			SeldaVik.Core.Utilities.SafeDispose(ref this.end);
		}
	}
}
