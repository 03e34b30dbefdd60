/*
 * Reads a package file through a DataStream. The constructor checks the header magic, then loads
 * an item info table and a location table, both with the header's item count and in matching
 * order. Guid lookups scan the info array linearly. Read uses the matched index in both tables to
 * seek to the item's stored bytes and decompress them according to its compression mode. Every
 * read moves the one shared stream position, and Dispose disposes that stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.IO;
using SharpDX.Multimedia;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.IO.Package
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed partial class PackageReader : IDisposable
    {
        /// <summary>
        /// Indexed like items: entry i holds the absolute offset and stored byte size of item i's
        /// data.
        /// </summary>
        private PackageItemLocationEntry[] assetPointerTable;
        private PackageItemInfo[] items;
        private DataStream stream;
        private readonly PackageVersion version;

        public PackageVersion Version
        {
            get { return version; }
        }

        public IReadOnlyList<PackageItemInfo> Items
        {
            get { return items; }
        }

      
        private SeldaVik.Core.IO.Compression.LZF lzf = new SeldaVik.Core.IO.Compression.LZF();

        /// <summary>
        /// Expects the stream to be positioned at the header, since the header is read from the
        /// current position.
        /// </summary>
        public PackageReader(DataStream stream)
        {
            this.stream = stream;
            var header = stream.Read<PackageFileHeader>();

            if (header.Magic != PackageConstants.Magic)
            {
                throw new InvalidOperationException("not a package file");
            }

            version = header.Version;

            // Both tables sit at absolute offsets taken from the header, so the order of the two
            // seeks does not matter.
            stream.Position = header.ItemsInfoLocation;
            items = stream.ReadRange<PackageItemInfo>(header.ItemCount);

            stream.Position = header.ItemsDataTableLocation;
            assetPointerTable = stream.ReadRange<PackageItemLocationEntry>(header.ItemCount);
        }

        public IReadOnlyList<Guid> GetPackageOfType(Guid typeId)
        {
            return items.Where(i => i.TypeId == typeId).Select(p => p.Id).ToList();
        }

        public bool Contains(Guid id)
        {       
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With duplicate ids the first match wins; an unknown id throws rather than returning
        /// null.
        /// </summary>
        public byte[] Read(Guid id)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Id == id)
                {
                    return Read(i);
                }
            }

            throw new InvalidOperationException("asset Not found");
        }

        private byte[] Read(int index)
        {
            var info = items[index];
            var location = assetPointerTable[index];
            stream.Position = location.Location;
            var data = stream.ReadRange<byte>((int)location.Size);

            switch (info.CompressionMode)
            {
                case PackageCompressionMode.LZ:
                    // LZ decompression needs its output length up front, so the buffer is sized
                    // from the recorded UncompressedLength.
                    var uncompressed = new byte[info.UncompressedLength];
                    lzf.Decompress(data, data.Length, uncompressed, uncompressed.Length);
                    return uncompressed;
                case PackageCompressionMode.Snappy:
                    return SeldaVik.Core.IO.Compression.SnappyCodec.Uncompress(data, 0, data.Length);
                default:
                    // Any other mode returns the stored bytes unchanged.
                    return data;
            }
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        public static PackageReader FromByteArray(byte[] data)
        {
            // The stream is readable and writable and is rewound after the copy, so the
            // constructor reads the header from offset 0.
            var stream = new DataStream(data.Length, true, true);
            stream.WriteRange(data);
            stream.Position = 0;
            return new PackageReader(stream);
        }
        
    }
}
