using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Tells whether timestamps taken between its begin and end are reliable, and the frequency of
	/// the GPU counter
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DisjointQuery : Query
	{
		public DisjointQuery(Device device)
			: base(device, new QueryDescription { Type = QueryType.TimestampDisjoint })
		{
		}

		/// <summary>
		/// Reads the result without waiting; false while the GPU has not finished
		/// </summary>
		public bool TryGetData(DeviceContext deviceContext, out QueryDataTimestampDisjoint result)
		{
			return deviceContext.GetData(this, AsynchronousFlags.DoNotFlush, out result);
		}
	}
}
