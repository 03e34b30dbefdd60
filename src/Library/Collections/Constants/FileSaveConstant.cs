/*
 * Exposes one editable string property, tagged with the file-save string type, and passes its
 * current value to the output of Constant each time that method runs.
 */
using System.ComponentModel.Composition;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Constants
{
    [ServiceImporter]
    public class FileSaveConstant
    {
        [Property]
        [StringType(SeldaVik.Runtime.StringType.FileSave)]
        public string Path = "";

        [Metadata("flt.library.collections.constants.filesave", "FileSave", "Constant", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        public void Constant(out string output)
        {
            // Nothing is checked or changed here, so output is exactly what Path holds at the time
            // of the call.
            output = this.Path;
        }
    }
}
