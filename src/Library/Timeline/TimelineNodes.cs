/*
 * Wraps the timeline player as nodes: reading the play state and the current time, seeking,
 * play/pause/stop control, pausing at a set time, and setting the manager's thread count. Every
 * node reads or calls the player or manager it was given, so all instances act on the same shared
 * player.
 */
#region Using Directives

using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;

#endregion Using Directives

namespace SeldaVik.Library.Timeline
{
    /// <summary>
    /// Basic nodes for the timeline manager.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TimelineNodes
    {
        #region Constructor        

        readonly TimelineManagerBase timeline;

        public TimelineNodes(TimelineManagerBase timeline)
        {
            if (timeline == null)
            {
                throw new ArgumentNullException("timeline");
            }
            this.timeline = timeline;
        }

        #endregion

        [Metadata("flt.library.base.timeliner.isplaying", "IsPlaying", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public bool IsPlaying()
        {
            return timeline.Player.IsPlaying;
        }

        [Metadata("flt.library.base.timeliner.currentTime", "Time", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(false)]
        public TimeSpan CurrentTime()
        {
            // Under external control the reported time is ManualTime instead of the player's own
            // CurrentTime.
            if (timeline.Player.externalControl){
                return timeline.Player.ManualTime;    
            }else{
                return timeline.Player.CurrentTime;
            }                  
        }         

        [Metadata("flt.library.base.timeliner.seek", "Seek", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(true)]
        public void Seek(float time, bool doSeek)
        {
            if (doSeek)
            {
                // The time is passed to the player as given.
                timeline.Player.Seek(time);
            }
        }

        [Metadata("flt.library.base.timeliner.playuntil", "PlayUntil", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(true)]
        public void PlayUntil(float time, bool enabled, bool autoResume)
        {
            if (enabled)
            {
                // Re-checked on every call: with time 5, a current time of 6 s pauses, while a
                // current time of 3 s calls Play when autoResume is set. This uses CurrentTime
                // even under external control, unlike the Time node.
                if ((float)timeline.Player.CurrentTime.TotalSeconds >= time){
                    timeline.Player.Pause();
                }else if (autoResume){
                   timeline.Player.Play();
                }
            }
        }

        [Metadata("flt.library.base.timeliner.play", "Play", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(true)]
        public void Play(bool enabled, bool play, bool stop)
        {
            if (enabled)
            {
                // Play or Pause is called only when the requested state differs from the current
                // one, not on every call.
                if (timeline.Player.IsPlaying != play){
                    if (play)
                        timeline.Player.Play();
                    else
                        timeline.Player.Pause();
                }

                // Checked after play/pause, so with stop set it is the last action of the call,
                // whatever play requested.
                if (stop){
                    timeline.Player.Stop();
                }
            }
        }

        [Metadata("flt.library.base.timeliner.threadcount", "SetThreadCount", "Timeline", SubCategory = "", Author="daldetro")]
        [Operator(true)]
        [FlowControl("Apply")]
        public void SetThreadCount(int threadCount = 1)
        {
          // The value goes to the manager without a range check.
          timeline.ThreadCount = threadCount;
        }
    }
}
