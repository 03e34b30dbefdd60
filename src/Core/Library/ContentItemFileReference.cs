/*
 * Mutable pair linking a content id to a path string, with no validation.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public class ContentItemFileReference
	{
		public Guid Id;
		public string Path;
	}
}
