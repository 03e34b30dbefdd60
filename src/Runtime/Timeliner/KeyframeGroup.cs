/*
 * Holds a set of keyframes and reports the earliest and latest of their times through From and To.
 * Both properties rescan the list on every read, so they stay correct after Remove.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.API;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public class KeyframeGroup 
	{
	    private List<Keyframe> keyframes;


		float min;
		float max;

        public KeyframeGroup() 
		{
		    keyframes = new List<Keyframe>();
        }

	    public IReadOnlyList<Keyframe> Keyframes => keyframes;

	    public KeyframeGroup(IEnumerable<Keyframe> keyframes)
	    {
	        this.keyframes = keyframes.ToList();
	        Invalidate( );
        }

		public void Remove( Keyframe kf)
		{
			keyframes.Remove( kf);
		}

		public void Add( Keyframe kf)
		{
			if (min == float.MinValue) 
			{ 
			  return;
			}

			if( kf.Time >= min || kf.Time <= max ) 
			{
				keyframes.Add( kf );
				Invalidate( );
			}
		}

		/// <summary>
		/// Scans all keyframes for the time bounds. With an empty list, min stays float.MaxValue
		/// and max stays float.MinValue, so From and To come back inverted.
		/// </summary>
		public void Invalidate( ) 
		{
			min = float.MaxValue;
			max = float.MinValue;

			for ( int i = 0; i < keyframes.Count; ++i )
			{
				var k = keyframes[i];

				min = k.Time < min ? k.Time : min;
				max = k.Time > max ? k.Time : max;
			}
		}

		public float From 
		{
			get
			{ 
				Invalidate( );
				return min;
			}
		}

		public float To 
		{
			get 
			{ 
				Invalidate( );
				return max;
			}
		}
	}
}
