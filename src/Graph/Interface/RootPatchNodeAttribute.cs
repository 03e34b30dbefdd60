using SeldaVik.API;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
	/// <summary>
	/// Determines that a Node is a RootPatchNode and will be shown as an option to load.
	/// </summary>
	[ComVisible(false)]
	public class RootPatchNodeAttribute : NodeAttribute
	{
		/// <summary>
		/// Marks a node class as a root patch that is offered as an option to load.
		/// </summary>
		public RootPatchNodeAttribute()
		{ }
	}
}
