/*
 * Stages the index list and the per-geometry descriptions that FlexEnvironmentD3D turns into one
 * shared display index buffer and one Geometry per description.
 */
using SeldaVik.Core.Collections;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexGeometryDisplayHost
    {
        public StructList<int> geometryIndices;
        public StructList<GeometryDisplayDescription> geometryDescriptions;
        public FlexGeometryDisplayHost(int capacity)
        {
            geometryIndices = new StructList<int>(capacity);
            geometryDescriptions = new StructList<GeometryDisplayDescription>();
        }

        /// <summary>
        /// Only the index list is resized; descriptions grow on demand.
        /// </summary>
        public void SetCapacity(int newCapacity)
        {
            geometryIndices.SetCapacity(newCapacity);
        }

        public void AddGeometry(GeometryDisplayDescription desc)
        {
            geometryDescriptions.Add(desc);
        }

        /// <summary>
        /// Indices go into one flat list, and descriptions pick out regions of it by StartIndex and
        /// IndexCount.
        /// </summary>
        public void Append(int index)
        {
            geometryIndices.Add(index);
        }

        public void Reset()
        {
            geometryIndices.Clear();
            geometryDescriptions.Clear();
        }
    }

}
