/*
 * Exposes the width and height last stored by the GlobalResolution Set operator through one static
 * operator. The two files share that state through public static fields.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes; 
using  SeldaVik.Core.Input;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics
{
	[FunctionLibrary("GetResolution")]
	[ComVisible(false)]
	public static class GetResolution
	{
	    [Metadata(
	        "flt.library.graphics.resolution.get",
	        "GlobalResolution",
	        "Get",
	        SubCategory="",
	        Author="daldetro")]
	    [Operator(false)]
	    public static void Get(out int width, out int height)
	    {

	        // Reads the static fields of GlobalResolution; this operator takes no inputs and holds
	        // no state.
	        width = GlobalResolution.width;
	        // Before any Set has run, both outputs are zero, the default for static int fields.
	        height = GlobalResolution.heigth;
	    }
	}
}
