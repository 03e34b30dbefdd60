/*
 * Graph operator that blocks the calling thread for the given number of milliseconds when enabled.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Sys {
	[FunctionLibrary("GC Utils")]
	[ComVisible(false)]
	public static class ThreadNodes {
		
		[Metadata(
			"flt.library.base.system.threading.sleep",
			"Sleep",
			"System",
		    Author="Seldavik"
		)]
		[Operator(true)]
		public static void Sleep(bool enabled, int timeInMilliseconds) {
			// Thread.Sleep(0) gives up the rest of the time slice. -1 waits forever. Any other
			// negative value throws ArgumentOutOfRangeException.
			if (enabled) Thread.Sleep(timeInMilliseconds);
		}
	}
}
