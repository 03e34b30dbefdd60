/*
 * Stores one level of a hierarchy path: an id and a delegate that yields the display name on
 * demand.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public class HierarchyItem
	{
		public Guid UniqueId;
		public Func<string> NameGetter;
	}
}
