/*
 * Event arguments that carry a single IPin through the GenericEventArgs base.
 */
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
	[ComVisible(false)]
	public class PinEventArgs : GenericEventArgs<IPin>
	{
		public PinEventArgs(IPin pin)
			: base(pin)
		{ }
	}
}
