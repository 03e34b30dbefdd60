/*
 * Holds a start point, end point and duration, starting a stopwatch and placing Position at the
 * start when constructed. IsCompleted compares lasttime, which starts at zero, against the
 * duration.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

using SharpDX;
namespace SeldaVik.Core.Maths.Filters {
    [ComVisible(false)]
    public class OneOff2 {
        private readonly Vector2 startPoint;
        private readonly Vector2 endPoint;
        private readonly Stopwatch stopwatch;
        private readonly float time;

        private float lasttime;


        public Vector2 Position
        {
            get;
            private set;
        }
        public bool IsCompleted
        {
            get
            {
                return this.lasttime >= this.time;
            }
        }



        public OneOff2(Vector2 startPoint, Vector2 endPoint, float time)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            this.time = time;

            this.stopwatch = Stopwatch.StartNew();
            this.Position = startPoint;
        }
    }
}
