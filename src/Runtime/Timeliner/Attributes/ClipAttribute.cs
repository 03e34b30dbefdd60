/*
 * Declares two memberless marker attributes, both marked not visible to COM.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner.Attributes
{
	[ComVisible(false)]
	public class ClipAttribute : Attribute { }

	[ComVisible(false)]
	public class ClipGroupAttribute : Attribute { }
}
