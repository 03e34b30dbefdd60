/*
 * Holds keyframes of any value type and rebuilds an AnimationSteps evaluator from their times and
 * values whenever the keyframes change, as signalled through the base class hook.
 */
using SeldaVik.Core.Maths.Animation;
using System;
using System.Runtime.InteropServices;
using System.Linq;
namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public class StepTrack<TValue> : TrackBase<Keyframe<TValue>>
	{
		private AnimationSteps<TValue> steps;
		/// <summary>
		/// This is null while the track has no keyframes, and again after they are all removed.
		/// </summary>
		public AnimationSteps<TValue> StepEvaluator
		{
			get
			{
				return this.steps;
			}
		}
		public StepTrack(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name) : base(groupId, trackId, pname, name)
		{
		}
		public override Type DataType
		{
			get
			{
				return typeof(TValue);
			}
		}
		/// <summary>
		/// AddKeyFrames sorts the list and raises the change notification. So StepEvaluator already
		/// includes this key on return, unless updates are suspended.
		/// </summary>
		public Keyframe<TValue> AddKeyFrame(float time, TValue value)
		{
			Keyframe<TValue> keyframe = new Keyframe<TValue>(time, value);
			base.AddKeyFrames(new Keyframe[]
			{
				keyframe
			});
			return keyframe;
		}
		protected override void OnKeyFramesChanged()
		{
			base.OnKeyFramesChanged();
			if (base.KeyFrames.Count > 0)
			{
				// Both arrays come from the same sorted list, so index i pairs each time with its
				// value.
				float[] times = (from k in base.KeyFrames
								 select k.Time).ToArray<float>();
				TValue[] values = (from k in base.KeyFrames
								   select k.Value).ToArray<TValue>();
				this.steps = new AnimationSteps<TValue>(times, values);
				return;
			}
			this.steps = null;
		}
	}
}
