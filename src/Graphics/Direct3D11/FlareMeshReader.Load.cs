/*
 * Parses a mesh file image held in a byte array. It checks the header magic against fcc and seeks
 * to the location table the header points at. It reads MeshCount location entries, then for each
 * entry seeks to that record's offset and hands the stream to the per-mesh Load overload, which
 * returns a geometry, a tag and a disposer.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using System;
    using SeldaVik.Core.Collections;
    using SharpDX;

	public partial class FlareMeshReader
	{
        /// <summary>
        /// Reads every mesh of a file image and appends its geometry, tag and disposer to the three
        /// spreads; the spreads are not cleared first.
        /// </summary>
        public static void Load(Direct3D11GraphicsDevice graphicsDevice, byte[] data, Spread<Geometry> geometries, Spread<Int3> tags, Spread<IDisposable> disposables)
        {
            using (var dataStream = DataStream.Create(data, true, false))
            {
                var head = dataStream.Read<Header>();
                if (head.Magic != fcc)
                {
                    throw new System.IO.InvalidDataException("Not a mesh file.");
                }

                // The table is at an absolute offset, so the stream jumps there first; the loop
                // then jumps back to each record's own offset.
                dataStream.Position = head.MeshLocationTable;
                var locations = new MeshLocation[head.MeshCount];
                dataStream.ReadRange(locations, 0, head.MeshCount);

                for (int i = 0; i < locations.Length; i++)
                {
                    dataStream.Position = locations[i].Offset;

                    Int3 tag;
                    IDisposable dispose;
                    var geometry = Load(graphicsDevice, dataStream, locations[i], head, out tag, out dispose);

                    // Each spread grows by one and its new last slot is filled, so the three
                    // spreads line up by index only if they held equal counts on entry.
                    geometries.SliceCount++;
                    geometries[geometries.SliceCount - 1] = geometry;
                    tags.SliceCount++;
                    tags[tags.SliceCount - 1] = tag;
                    disposables.SliceCount++;
                    disposables[disposables.SliceCount - 1] = dispose;
                }
            }
        }
	}
}
