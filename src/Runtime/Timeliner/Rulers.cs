/*
 * Named time markers on the timeline. Ruler.CompareTo and RulerComparer both order by Time alone,
 * so rulers with equal times compare as equal whatever their names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
    public sealed class Ruler : IComparable<Ruler>
    {


        public float Time { get; set; }
        public string Name { get; set; }
        public Ruler(float time, string name)
        {
            Time = time;
            // A null name is stored as an empty string, so Name starts out non-null.
            Name = name ?? "";
        }
        public Ruler(float time)
            : this(time, "")
        {
        }

        public int CompareTo(Ruler other)
        {
            return this.Time.CompareTo(other.Time);
        }
    }

    [ComVisible(false)]
    public class RulerComparer : IComparer<Ruler>
    {

        public int Compare(Ruler x, Ruler y)
        {
            float time = x.Time;
            return time.CompareTo(y.Time);
        }
    }
}
