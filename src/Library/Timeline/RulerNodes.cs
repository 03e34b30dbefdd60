/*
 * Exposes the timeline's rulers as nodes: a ruler's time looked up by index, and bang inputs that
 * seek to the next or previous ruler. All three go through the timeline manager passed to the
 * constructor.
 */
#region Using Directives

using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Basic nodes for the ruler.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RulerNodes
    {
        #region Constructor        

        readonly TimelineManagerBase timeline;

        /// <summary>
        /// A null timeline fails here, at construction, rather than later when a node runs.
        /// </summary>
        public RulerNodes(TimelineManagerBase timeline)
        {
            if (timeline == null)
            {
                throw new ArgumentNullException("timeline");
            }
            this.timeline = timeline;
        }

        #endregion

        [Metadata("flt.library.base.timeliner.rulerbyindex", "RulerByIndex", "Timeline", SubCategory = "", Author="daldetro")]
        [Slicewise(false)]
        [Operator(false)]
        public float RulerByIndex(int index, out bool isValid)
        {
            // An index out of range returns 0 with isValid false, so a ruler placed at time 0 can
            // only be told apart from a bad index by the flag.
            if (index >= 0 && index < timeline.Timeline.Rulers.Count){
                isValid = true;
                return timeline.Timeline.Rulers[index].Time;
            }else{
                isValid = false;
                return 0;
            }
        }

        [Metadata("flt.library.base.timeliner.nextchapter", "NextChapter", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(true)]
        public void NextChapter([BoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang)]bool seek)
        {
            if (seek)
            {
                 // Seeks only on calls where seek is true. Where the next ruler is found is left
                 // to the timeline manager.
                 timeline.SeekToNextRuler();
            }
        }

        [Metadata("flt.library.base.timeliner.previouschapter", "PreviousChapter", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(true)]
        public void PreviousChapter([BoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang)]bool seek, float epsilon = 0.0f)
        {
            if (seek){
                 // epsilon is passed to the manager unchanged.
                 timeline.SeekToPreviousRuler(epsilon);
            }
        }


    }
}
