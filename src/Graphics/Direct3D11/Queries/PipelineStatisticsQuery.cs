using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Counts the work done by each pipeline stage between begin and end
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PipelineStatisticsQuery : DataQuery<QueryDataPipelineStatistics>
	{
		public PipelineStatisticsQuery(Device device)
			: base(device, QueryType.PipelineStatistics)
		{
		}
	}
}
