/*
 * Event arguments that carry a single ILink through the GenericEventArgs base.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph.Model
{
	[ComVisible(false)]
	public class LinkEventArgs : SeldaVik.Core.GenericEventArgs<ILink>
	{
		public LinkEventArgs(ILink link)
			: base(link)
		{
		}
	}
}
