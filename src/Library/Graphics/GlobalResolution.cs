/*
 * Supplies a render resolution. Set reports the size of the attached control, or the given
 * defaults, and also copies the result into the static width and heigth fields so other code can
 * read the last value without a reference to this instance.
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
    [ServiceImporter]
    [ComVisible(false)]
    public class GlobalResolution
    {
        IFlareControlState controlState;

        [EventSink]
        public IFlareControlState Control
        {
            set { controlState = value; }
        }

        public static int width;
        public static int heigth;


        [Metadata(
            "flt.library.graphics.globalresolution.set",
            "GlobalResolution",
            "Direct3D11",
            SubCategory="Scene",
            Author="daldetro",
            Help="")]
        [Operator(true)]
        public void Set([Default(1280)] int defaultWidth, 
                        [Default(720)] int defaultHeigth,
                        bool forceDefault,
                        out int width, out int height)
        {
            // The defaults are used when no control state has been delivered through Control or
            // when forceDefault is true. With no control and the default inputs this gives 1280 by
            // 720.
            width = controlState == null | forceDefault ? defaultWidth : (int)controlState.AttachedControl.Size.Width;
            height = controlState == null | forceDefault ?  defaultHeigth : (int)controlState.AttachedControl.Size.Height;
            GlobalResolution.width = width;
            GlobalResolution.heigth = height;
        }
    }
}
