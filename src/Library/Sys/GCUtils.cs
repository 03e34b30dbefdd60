/*
 * Operators that report garbage collector statistics through System.GC. Each one is gated by an
 * enabled flag and reports zeros when the flag is off.
 */
using System;

using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Sys {
	[FunctionLibrary("GC Utils")]
	[ComVisible(false)]
	public static class GCUtils {
		
		[Metadata(
			"flt.library.base.system.gc.collections",
			"CollectionCount",
			"System",
			SubCategory = "GC",
		    Author="Seldavik"
		)]
		[Operator(false)]
		public static void CollectionCount(bool enabled, out int gen0, out int gen1, out int gen2) {
			if (enabled) {
				// These counts add up from the start of the process. Collecting a generation also
				// collects the younger ones, so gen0 is at least as large as gen1, and gen1 at
				// least as large as gen2.
				gen0 = GC.CollectionCount(0);
				gen1 = GC.CollectionCount(1);
				gen2 = GC.CollectionCount(2);
			} else {
				gen0 = 0;
				gen1 = 0;
				gen2 = 0;
			}
		}
		
		[Metadata(
			"flt.library.base.system.gc.totalmemory",
			"TotalMemory",
			"System",
			SubCategory = "GC",
		    Author="Seldavik"
		)]
		[Operator(false)]
		public static int GetTotalMemory(bool enabled, bool forceCollection) {
			if (enabled) {
				// GetTotalMemory returns a byte count as a long. Casting it to int wraps once the
				// value passes int.MaxValue, about 2 GB. If forceCollection is true, the call may
				// wait for a collection first.
				return (int)GC.GetTotalMemory(forceCollection);
			} else {
				return 0;
			}
		}
	}
}
