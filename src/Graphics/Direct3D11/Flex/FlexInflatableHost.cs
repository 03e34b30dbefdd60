/*
 * Keeps one entry per inflatable body across five parallel lists: offset, count, volume, pressure
 * and scale. Append adds to all five together, so a single index addresses the same body in each.
 */
using System;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexInflatableHost
    {
        StructList<int> offset;
        StructList<int> count;
        StructList<float> volume;

        StructList<float> pressure;
        StructList<float> scale;

        public FlexInflatableHost(int capacity)
        {
            offset = new StructList<int>(capacity);
            count = new StructList<int>(capacity);
            volume = new StructList<float>(capacity);
            pressure = new StructList<float>(capacity);
            scale = new StructList<float>(capacity);
            
        }

        public void Append(int offset, int count, float volume, float pressure, float scale)
        {
            this.offset.Add(offset);
            this.count.Add(count);
            this.volume.Add(volume);
            this.pressure.Add(pressure);
            this.scale.Add(scale);
        }


        /// <summary>
        /// Indexes at or past the current count are ignored, so only pressures of inflatables
        /// already appended can change.
        /// </summary>
        public void SetPressure(int index, float pressure)
        {
            if(index < this.pressure.Count) this.pressure[index] = pressure;
        }

        public void Update(Solver solver)
        {
        }


        /// <summary>
        /// Clears all five lists together so they stay aligned.
        /// </summary>
        public void Reset()
        {
            offset.Clear();
            count.Clear();
            volume.Clear();
            pressure.Clear();
            scale.Clear();
        }
    }
}
