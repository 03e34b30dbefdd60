/*
 * Bakes one timeline track into an immutable GPU structured buffer by sampling it at a fixed frame
 * rate, and keeps that buffer between calls. The four public methods differ only in element type
 * and all go through GetClipTexture. That method rebuilds when the clip id, frame rate or mode
 * changes, or when the watched track raises a keyframe event that sets the reset flag.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.Runtime.InteropServices;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Timeline
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ClipToBufferNodes : IDisposable
	{
		/// <summary>
		/// ZeroToLast samples from time zero and FirstToLast from the first keyframe's time; both
		/// stop before the last keyframe.
		/// </summary>
		public enum Mode
		{
			ZeroToLast,
			FirstToLast
		}

		private readonly ClipManagerBase clips;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private StructuredBufferReadView currentClip;
		private Guid currentClipId;
		private float currentFramesPerSecond = 60;
		private bool reset = false;
		private Mode currentMode = Mode.ZeroToLast;
		/// <summary>
		/// Track whose keyframe events are subscribed, so that edits to it mark the cached buffer
		/// for rebuild.
		/// </summary>
		private ITrack currentTrack;

		public ClipToBufferNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
		{
			if (clips is null)
				throw new ArgumentNullException(nameof(clips));
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));
			this.clips = clips;
			this.graphicsDevice = graphicsDevice;
		}

		private ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
		{
			if (track is null)
				return null;
			if (track.DataType != typeof(T))
				return null;
			return this.clips.GetEvaluator<T>(track);
		}

		private StructuredBufferReadView GetClipTexture<T>([Runtime.Timeliner.Attributes.Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60.0f) where T : struct
		{
			// The clip id, frame rate and mode form the cache key. The element type T is not part
			// of it.
			if (this.currentClipId != clipId || this.currentFramesPerSecond != framesPerSecond || mode != currentMode)
			{
				this.reset = true;
				this.currentClipId = clipId;
				this.currentFramesPerSecond = framesPerSecond;
				this.currentMode = mode;
			}

			if (this.reset == true)
			{
				// The old view is disposed first, so a missing track, or one with fewer than two
				// keyframes, makes the call return null instead of stale data.
				SafeDispose(ref this.currentClip);

				if (this.currentTrack != null)
				{
					this.currentTrack.KeyFrameAdded -= OnChange;
					this.currentTrack.KeyFrameRemoved -= OnChange;
					this.currentTrack.KeyFramesChanged -= OnKeyFramesChanged;
				}

				var track = this.clips.Timeline.FindTrackById(clipId);
				if (track != null && track.RawKeyFrames.Count > 1)
				{
					this.currentTrack = track;
					this.currentTrack.KeyFrameAdded += OnChange;
					this.currentTrack.KeyFrameRemoved += OnChange;
					this.currentTrack.KeyFramesChanged += OnKeyFramesChanged;

					float maxTime = track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time;
					float startFrame = mode == Mode.ZeroToLast ? 0.0f : track.RawKeyFrames[0].Time;
					var eval = GetTrackEvaluator<T>(track);
					if (eval != null)
					{
						// The count truncates the span. Keyframes at 2 s and 5 s at 60 fps give
						// 180 frames from 2 s in FirstToLast, or 300 frames from 0 s in
						// ZeroToLast. The last sample falls 1/60 s before the final keyframe.
						int frameCount = (int)((maxTime - startFrame) * this.currentFramesPerSecond);
						var data = new T[frameCount];
						{
							for (var i = 0; i < frameCount; ++i)
							{
								var time = startFrame + i / this.currentFramesPerSecond;
								data[i] = eval.GetValue(time, PlayMode.Once);
							}
						}
						using (var dataStream = DataStream.Create(data, true, true))
						{
							using (var immutableStructBuffer = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(data, data.Length))
							{
								// The read view is acquired before the using block disposes the
								// buffer wrapper; the view is what the class keeps and later
								// disposes.
								this.currentClip = immutableStructBuffer.AcquireReadView();
							}
						}
					}
				}
				// The flag is cleared even when nothing was built, so a failed lookup waits for a
				// parameter change or a keyframe event before it runs again.
				this.reset = false;
			}
			return currentClip;
		}

		[Metadata("flt.library.graphics.cliptobufferfloat","ClipToBuffer", "Float", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		public StructuredBufferReadView GetClipBufferValue([Runtime.Timeliner.Attributes.Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60)
		{
			return this.GetClipTexture<float>(clipId, mode, framesPerSecond);
		}

		[Metadata("flt.library.graphics.cliptobuffer2d", "ClipToBuffer", "Vector2", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		public StructuredBufferReadView GetClipBufferVector2([Runtime.Timeliner.Attributes.Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60)
		{
			return this.GetClipTexture<Vector2>(clipId, mode, framesPerSecond);
		}

		[Metadata("flt.library.graphics.cliptobuffer3d", "ClipToBuffer", "Vector.", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		public StructuredBufferReadView GetClipBufferVector3([Runtime.Timeliner.Attributes.Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60)
		{
			return this.GetClipTexture<Vector3>(clipId, mode, framesPerSecond);
		}


		[Metadata("flt.library.graphics.cliptobuffercolor", "ClipToBuffer", "Color", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		public StructuredBufferReadView GetClipBufferColor([Runtime.Timeliner.Attributes.Clip] Guid clipId, Mode mode = Mode.ZeroToLast, float framesPerSecond = 60)
		{
			return this.GetClipTexture<Color4>(clipId, mode, framesPerSecond);
		}
		private void OnKeyFramesChanged(object sender, EventArgs e)
		{
			// Keyframe edits only set the flag; the rebuild happens lazily on the next
			// GetClipTexture call.
			this.reset = true;
		}

		private void OnChange(object sender, Keyframe e)
		{
			this.reset = true;
		}
		public void Dispose()
		{
			SafeDispose(ref this.currentClip);
		}
	}
}
