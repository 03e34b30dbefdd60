/*
 * Graph operator that outputs an exception's message, or an empty string when no exception is
 * given.
 */
using System.Runtime.InteropServices;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Sys {

	[FunctionLibrary("Exceptions")]
	[ComVisible(false)]
	public static class Exceptions {

		[Metadata(
			"flt.library.base.system.exception.message",
			"Message",
			"Exception",
			SubCategory = "",
		    Author="Seldavik"
		)]
		[Slicewise(false),
		 Operator]
		public static void ExceptionMessage(System.Exception exception, out string message) {
			// Both branches assign the out parameter, so the output is never left unset.
			if (exception != null) {
				message = exception.Message;
			} else {
				message = "";
			}
		}
	}
}
