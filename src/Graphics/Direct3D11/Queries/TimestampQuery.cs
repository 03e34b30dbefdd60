using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Records the GPU counter when it is ended
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class TimestampQuery : Query
	{
		public TimestampQuery(Device device)
			: base(device, new QueryDescription { Type = QueryType.Timestamp })
		{
		}

		/// <summary>
		/// Reads the counter without waiting; false while the GPU has not reached it
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out long result)
		{
			return deviceContext.GetData(this, AsynchronousFlags.DoNotFlush, out result);
		}
	}
}
