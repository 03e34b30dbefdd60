/*
 * Builds a disc appender delegate that offsets a collected set of child delegates by one position.
 * Group stores the position and the collected spreads and returns Apply. When a DiscAppender later
 * invokes it, Apply pushes the position, runs each child so that their discs are shifted, then
 * pops the position.
 */
using System.Collections.Generic;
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
    public class DiscCollectorAppender
    {
        Vector3 position;
        IReadOnlyList<Spread<DiscAppenderDelegate>> discAppenders;

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.discs.collector", "Collector", "Disc", SubCategory="Descriptor", Author = "daldetro", Help = "")]
        public DiscAppenderDelegate Group([ViewportTool(ViewportToolType.Translate)]Vector3 position, [DataCollector]IReadOnlyList< Spread<DiscAppenderDelegate>> discAppenders)
        {
            this.position = position;
            this.discAppenders = discAppenders;

            // The returned delegate reads the fields when it runs, so a later Group call also
            // changes what a delegate returned earlier does.
            return Apply;
        }

        private void Apply(DiscAppender context)
        {
            context.PushPosition(position);
            // Null spreads and null slices are skipped. Children may push their own positions, and
            // those add to this one.
            for (int i = 0; i < discAppenders.Count; i++)
            {
                if (discAppenders[i] != null)
                {
                    for (int j = 0; j < discAppenders[i].SliceCount; j++)
                    {
                        if(discAppenders[i][j] != null) discAppenders[i][j]( context );
                    }
                }
            }
            // Restores the parent offset so sibling appenders that run after this group are not
            // shifted.
            context.PopPosition();
        }
    }
}
