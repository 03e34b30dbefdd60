/*
 * Bakes every track of one timeline group that has a given element type into an immutable 1D
 * texture array, one row per track, sampled from time zero at a fixed frame rate. Each public
 * method picks the element type and matching DXGI format, then calls GetClipTexture.
 * GetClipTexture rebuilds the texture on every call after disposing the previous one, and Dispose
 * releases the last texture.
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
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Timeline
{
	[ServiceImporter]
	[ComVisible(false)]
	public class ClipToTextureGroupNodes : IDisposable
	{
		public enum Mode
		{
			ZeroToLast,
			FirstToLast
		}

		private readonly ClipManagerBase clips;
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private Texture1dReadView currentClip;

		public ClipToTextureGroupNodes(ClipManagerBase clips, Direct3D11GraphicsDevice graphicsDevice)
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

		private Texture1dReadView GetClipTexture<T>([Runtime.Timeliner.Attributes.Clip] Guid groupId, Format format, float framesPerSecond = 60.0f) where T : struct
		{
			// The previous texture is released before anything else, so a call that finds no
			// matching tracks returns null and leaves nothing cached.
			SafeDispose(ref this.currentClip);
			float maxTime = 0.0f;
			var trackEvals = new List<ITrackEvaluator<T>>();
			foreach (var group in this.clips.Timeline.Groups)
			{
				if (group.GroupId != groupId)
					continue;

				foreach (var track in group.Tracks)
				{
					if (track.DataType != typeof(T))
						continue;
					trackEvals.Add(this.GetTrackEvaluator<T>(track));
					// All rows share one width, set by the largest MaxTime() among the tracks, so
					// shorter tracks are still sampled up to that time.
					if (track.MaxTime() > maxTime)
						maxTime = track.MaxTime();
				}
			}

			if (trackEvals.Count == 0)
				return null;

			int frameCount = (int)(maxTime * framesPerSecond);
			// Samples are stored track by track. With 2 tracks, a 2 s span and 30 fps, frameCount
			// is 60, data holds 120 values, and track 1 occupies indices 60 to 119.
			var data = new T[frameCount * trackEvals.Count];
			int z = 0;
			foreach (var track in trackEvals)
			{
				for (var i = 0; i < frameCount; ++i)
				{
					var time = i / framesPerSecond;
					data[z] = track.GetValue(time, PlayMode.Once);
					z++;
				}
			}


			DataStream[] arrayStreams = new DataStream[trackEvals.Count];
			for (var i = 0; i < arrayStreams.Length; i++)
			{
				// Each stream holds one row's bytes, copied from that track's slice of data. Its
				// position is rewound so the factory reads the row from the start.
				DataStream stream = new DataStream(frameCount * Marshal.SizeOf<T>(), true, true);
				stream.WriteRange(data, i * frameCount, frameCount);
				stream.Position = 0;
				arrayStreams[i] = stream;
			}
			currentClip = this.graphicsDevice.ResourceFactory.CreateImmutableTexture1dArray(frameCount, Marshal.SizeOf<T>(), format, arrayStreams);

			// The staging streams are disposed once the texture exists; only the texture view is
			// kept.
			SafeDisposeAll(arrayStreams);
			return this.currentClip;
		}

		[Metadata("flt.library.graphics.grouptotexture1d", "GroupToTexture", "Value", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture1dReadView GetClipTextureValue([Runtime.Timeliner.Attributes.ClipGroup] Guid groupId, float framesPerSecond = 60)
		{
			return this.GetClipTexture<float>(groupId, Format.R32_Float, framesPerSecond);
		}

		[Metadata("flt.library.graphics.grouptotexture2d", "GroupToTexture", "Vector2", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture1dReadView GetClipTextureVector2([Runtime.Timeliner.Attributes.ClipGroup] Guid groupId, float framesPerSecond = 60)
		{
			return this.GetClipTexture<Vector2>(groupId, Format.R32G32_Float, framesPerSecond);
		}

		[Metadata("flt.library.graphics.grouptotexturecolor", "GroupToTexture", "Color", SubCategory = "", Author = "jdoe")]
		[Operator(false)]
		[FlowControl("Apply", true)]
		public Texture1dReadView GetClipTextureColor([Runtime.Timeliner.Attributes.ClipGroup] Guid groupId, float framesPerSecond = 60)
		{
			return this.GetClipTexture<SharpDX.Color4>(groupId, Format.R32G32B32A32_Float, framesPerSecond);
		}

		public void Dispose()
		{
			SafeDispose(ref this.currentClip);
		}
	}
}
