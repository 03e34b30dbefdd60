/*
 * Graph node that loads an audio asset by id, creates a Bass playback channel from it, and outputs
 * that channel. With Attach Time off, Evaluate starts and pauses the channel from the Play flag.
 * With it on, timeline play-status events seek and play or pause the channel, and each frame start
 * writes the channel position back as the timeline's manual time. Position seeks as a fraction of
 * the stream length.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Core.Multimedia;
using SeldaVik.Core.Multimedia.Audio;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "Audio", Category = "Assets", SubCategory = "", SystemName = "flt.library.assets.audio", AlwaysRun = true)]
	[ContentDropHandler("Asset Id", "Audio Asset", "E5375FB0-7EEB-43CD-862B-167DA22300E8")]
    [ComVisible(false)]
    public class AudioAsset : IRootNodeInstance, IDisposable
    {
        private readonly ISystemNotification systemNotification;
        private readonly ContentLoader contentLoader;
        private INodeParameter<Guid> asset;
        private INodeParameter<bool> play, loop, attachtl;
        private INodeParameter<float> position;
        private readonly TimelineManagerBase timeline;
        private IDataSource<AudioChannel> output;
        private AudioData audioData;
        private IRootNodeContainer container;

        private bool playing;
        private float length;
        private INotification error;

        public AudioAsset(
            TimelineManagerBase tl,
            ContentLoader contentLoader,
            ISystemNotification systemNotification)
        {
            this.timeline = tl;
            // Subscribed at construction and removed in Dispose, so the timeline does not keep
            // calling this node afterwards.
            this.timeline.Player.PlayStatusChanged += Player_PlayStatusChanged;
            this.systemNotification = systemNotification;
            this.contentLoader = contentLoader;
        }

        private void Player_PlayStatusChanged(object sender, EventArgs e)
        {
            // Acts only when attached and audio is loaded; otherwise externalControl is cleared so
            // the timeline is not left marked as externally controlled.
            if(this.attachtl.Value && this.audioData != null)
			{ 
                if(timeline.Player.IsPlaying)
				{
                    // On play, the channel seeks to the timeline's current time in seconds and
                    // resumes without restarting; externalControl is then set alongside the
                    // ManualTime updates in Context_OnBeginFrame.
                    AudioData.Bass.BASS_ChannelSetPosition(this.output.Value.Handle, timeline.Player.CurrentTime.TotalSeconds);
                    AudioData.Bass.BASS_ChannelPlay(this.output.Value.Handle, false);

                    playing = true;
                    timeline.Player.externalControl = true;
                }
				else
				{
                    AudioData.Bass.BASS_ChannelPause(this.output.Value.Handle);
                    playing = false;
                    timeline.Player.externalControl = false;
                }
			}
			else
			{
                timeline.Player.externalControl = false;
            }
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            // Bass is initialized before any asset change can create a channel.
            BassInitializerMinim.Initialize();

			this.asset = container.CreateParameter("Asset Id", Guid.Empty);
            this.asset.Metadata.SetOptionalAttribute(new ContentItemAttribute(AudioContentType.ContentTypeId_Guid));
            this.asset.ValueChanged += this.File_ValueChanged;

            this.play = container.CreateParameter("Play", false);
            this.loop = container.CreateParameter("Loop", true);
            this.attachtl = container.CreateParameter("Attach Time", false);
            this.position = container.CreateParameter("Position", 0f);
            this.position.ValueChanged += position_ValueChanged;

            this.output = container.CreateDataSource<AudioChannel>("Output", 0);

            this.container = container;
            container.Context.OnBeginFrame += Context_OnBeginFrame;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            if(this.attachtl.Value && this.timeline.Player.IsPlaying && this.audioData != null)
			{
                // The channel's byte position is converted to seconds and written as the
                // timeline's manual time, so a position of 2.5 seconds of audio sets ManualTime to
                // 2.5 seconds.
                long pos = AudioData.Bass.BASS_ChannelGetPosition(this.output.Value.Handle);
                var localpos = (float)AudioData.Bass.BASS_ChannelBytes2Seconds(this.output.Value.Handle, pos);

                timeline.Player.ManualTime = TimeSpan.FromSeconds(localpos);
            }
        }

        private void position_ValueChanged(object sender, EventArgs e)
        {
			if (this.output.Value != null && this.output.Value.Handle != 0)
			{
                // Position is a fraction of the stream length: 0.5 on a 180-second stream seeks to
                // 90 seconds.
                var pos = position.Value * length;
                AudioData.Bass.BASS_ChannelSetPosition(this.output.Value.Handle, (double)pos);
			}
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
			// Teardown runs in order: the old stream is freed and the output cleared, the previous
			// error removed, and the old audio data released to the loader, all before the new
			// load.
			if (this.output.Value != null)
			{
				AudioData.Bass.BASS_StreamFree(this.output.Value.Handle);
				this.output.Value = null;
			}

			if (this.error != null)
			{
				systemNotification.RemoveNotification(this, this.error);
				this.error = null;
			}

			if (this.audioData != null)
			{
				this.contentLoader.Release(this.audioData);
				this.audioData = null;
			}

			try
			{
				audioData = this.contentLoader.Load<AudioData>(this.asset.Value);
				this.output.Value = this.audioData.CreateChannel();
				// A new channel starts stopped; the length is cached in seconds for Position
				// seeks.
				this.playing = false;

                var len = AudioData.Bass.BASS_ChannelGetLength(this.output.Value.Handle);
                this.length = (float)AudioData.Bass.BASS_ChannelBytes2Seconds(this.output.Value.Handle, len);

				if (this.play.Value)
				{
					// With Play already on, playback starts from the beginning, and playing is set
					// so Evaluate does not call play again.
					AudioData.Bass.BASS_ChannelPlay(this.output.Value.Handle, true);
					this.playing = true;
				}
			}
			catch (Exception ex)
			{
				this.error = new Notification(NotificationSeverity.Error, ex.Message);
				this.systemNotification.AddNotification(this, this.error);
			}
        }

        public void Dispose()
        {
            // Both event handlers are detached first; then the Bass stream is freed and the audio
            // data released to the loader.
            this.timeline.Player.PlayStatusChanged -= Player_PlayStatusChanged;
            if (this.container != null)
                this.container.Context.OnBeginFrame -= Context_OnBeginFrame;
            if (this.output.Value != null)
                AudioData.Bass.BASS_StreamFree(this.output.Value.Handle);
			if (this.audioData != null)
			{
				this.contentLoader.Release(this.audioData);
			}
		}

        public void Evaluate()
        {
            // The Play flag drives the channel only when it is not attached to the timeline. The
            // playing field keeps each play or pause to one call per transition rather than one
            // per frame.
            if (!attachtl.Value && this.output.Value != null)
			{
				if (this.play.Value && !this.playing)
			    {
                    AudioData.Bass.BASS_ChannelPlay(this.output.Value.Handle, false);
				    this.playing = true;
			    }
			
			    if (!this.play.Value && this.playing)
			    {
                    AudioData.Bass.BASS_ChannelPause(this.output.Value.Handle);
				    this.playing = false;
			    }
            }
        }
    }
}
