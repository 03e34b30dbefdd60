/*
 * Immutable value holding the single Guid of the content item being invalidated.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public struct ContentInvalidateEventArgs
	{
		public readonly Guid UniqueId;

		public ContentInvalidateEventArgs(Guid uniqueId)
		{
			this.UniqueId = uniqueId;
		}
	}
}
