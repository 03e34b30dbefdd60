/*
 * Graph operator that launches a process for the given path, with an empty argument string,
 * whenever its bang input is true.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Sys {
	[FunctionLibrary("Process Nodes")]
	[ComVisible(false)]
	public static class ProcessNodes {
		
		[Metadata(
			"flt.library.base.system.process.start",
			"StartProcess",
			"System",
			Author= "Seldavik"
		)]
		[Operator(true)]
		public static void Start(
			string path,
			[BoolBehaviour(BoolBehaviour.Bang)] bool doStart) {

			// On calls where doStart is false, nothing is started. The returned Process is not
			// kept.
			if (doStart) Process.Start(path, "");
		}
	}
}
