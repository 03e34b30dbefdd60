using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries
{
	/// <summary>
	/// Counts the samples that pass the depth and stencil tests between begin and end
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class OcclusionQuery : DataQuery<long>
	{
		public OcclusionQuery(Device device)
			: base(device, QueryType.Occlusion)
		{
		}
	}
}
