/*
 * Holds one editable string property, tagged with the font string type, and passes its current
 * value straight to the output of Constant each time it runs.
 */
using System.ComponentModel.Composition;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Constants
{
    [ServiceImporter]
	public class FontConstant
	{
		[Property]
		[StringType(StringType.Font)]
		public string Font = "";

		[Metadata("flt.library.collections.constants.font", "Font", "Constant", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
		[Operator(false)]
		public void Constant(out string output)
		{
			output = this.Font;
		}
	}
}
