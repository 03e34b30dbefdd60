using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	/// <summary>
	/// How a track's details area is shown.
	/// </summary>
	[ComVisible(false)]
	public class TrackDetails
	{
		public bool ShowDetails { get; set; }

		public int DetailsHeight { get; set; }
	}
}
