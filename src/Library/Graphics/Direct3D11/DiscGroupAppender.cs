/*
 * Groups disc appender delegates, passed as a parameter array, under one position offset. Group
 * stores both and returns Apply. Apply pushes the offset on the DiscAppender, runs every non-null
 * slice of every non-null spread, and pops the offset so that later appenders are unaffected.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
        [ComVisible(false)]
        [ServiceImporter]
    public class DiscGroupAppender
    {
        Vector3 position;
        Spread<DiscAppenderDelegate>[] parentLayers;

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.discs.group", "Group", "Disc", SubCategory="Descriptor", Author = "daldetro", Help = "")]
        public DiscAppenderDelegate Group(Vector3 position, params Spread<DiscAppenderDelegate>[] parentLayers)
        {
            this.position = position;
            this.parentLayers = parentLayers;
            // Apply uses the stored fields, so calling Group again changes the behaviour of any
            // delegate returned earlier from this instance.
            return Apply;
        }

        private void Apply(DiscAppender context)
        {
            context.PushPosition(position);
            // When no layers are passed, params yields an empty array and only the push and the
            // pop happen.
            for (int i = 0; i < parentLayers.Length; i++)
            {
                if (parentLayers[i] != null)
                {
                    for (int j = 0; j < parentLayers[i].SliceCount; j++)
                    {
                        if(parentLayers[i][j] != null) parentLayers[i][j]( context );
                    }                
                }
            }
            context.PopPosition();
        }
    }
}
