/*
 * Adapts plain time-to-value delegates into track evaluators for five value types: float, Vector2,
 * Vector3, Vector4 and Color4. CanConvert accepts only those exact delegate and evaluator pairs.
 * CreateConverter picks a generic converter from the source type. That converter wraps the
 * delegate in an evaluator that calls it with the time and ignores the play mode.
 */
using SeldaVik.Core;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner.Converters
{
	[ComVisible(false)]
	public class FuncToTrackConverterFactory : ITypeConverterFactory
	{
		public bool CanConvert(Type from, Type to)
		{
			return
				(from == typeof(Func<float, float>) && to == typeof(ITrackEvaluator<float>)) ||
				(from == typeof(Func<float, Vector2>) && to == typeof(ITrackEvaluator<Vector2>)) ||
				(from == typeof(Func<float, Vector3>) && to == typeof(ITrackEvaluator<Vector3>)) ||
				(from == typeof(Func<float, Vector4>) && to == typeof(ITrackEvaluator<Vector4>)) ||
				(from == typeof(Func<float, Color4>) && to == typeof(ITrackEvaluator<Color4>))
			;
		}

		/// <summary>
		/// The choice depends on the source type alone and ignores to, so an unmatched source type
		/// yields null.
		/// </summary>
		public ITypeConverter CreateConverter(Type from, Type to)
		{
			if (from == typeof(Func<float, float>))
			{
				return new FuncToTrackConverter<float>();
			}
			if(from == typeof(Func<float, Vector2>))
			{
				return new FuncToTrackConverter<Vector2>();
			}
			if(from == typeof(Func<float, Vector3>))
			{
				return new FuncToTrackConverter<Vector3>();
			}
			if(from == typeof(Func<float, Vector4>))
			{
				return new FuncToTrackConverter<Vector4>();
			}
			if(from == typeof(Func<float, Color4>))
			{
				return new FuncToTrackConverter<Color4>();
			}
			return null;
		}

		private class FuncToTrackConverter<T> : ITypeConverter
		{
			public object Convert(object from)
			{
				// A from that is not a Func<float, T> throws on the cast. A null from yields an
				// evaluator that throws when it is first sampled.
				return new FuncEvaluator((Func<float, T>)from);
			}

			public bool Warning { get { return false; } }

			public string WarnMessage { get { return "Converting from function to track evaluator"; } }

			private class FuncEvaluator : ITrackEvaluator<T>
			{
				private readonly Func<float, T> func;

				public FuncEvaluator(Func<float, T> func)
				{
					this.func = func;
				}

				/// <summary>
				/// The play mode is dropped, so the delegate always receives the raw time with no
				/// looping or remapping.
				/// </summary>
				public T GetValue(float time, PlayMode playMode)
				{
					return func(time);
				}
			}
		}
	}
}
