/*
 * Serializes package items into one byte array: a header, a table of item infos, a table of size
 * and offset entries, then each item's data, optionally compressed. PackItems computes every
 * offset first, compressing each item through GetCompressedData, then writes the parts in that
 * order into a DataStream and returns its bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.IO;

namespace SeldaVik.Core.IO.Package
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class PackageWriter
    {
        /// <summary>
        /// Inputs shorter than this many bytes are stored uncompressed whatever mode was asked for.
        /// </summary>
        const int minLength = 16;

        private static byte[] GetCompressedData(byte[] uncompressedData, ref PackageCompressionMode compressionMode, out int compressedLength)
        {

                byte[] data;
                if (compressionMode == PackageCompressionMode.None || uncompressedData.Length < minLength)
                {
                    data = uncompressedData;
                    compressedLength = data.Length;
                    // The mode is written back through ref so the stored item info records that no
                    // compression was applied.
                    compressionMode = PackageCompressionMode.None;
                }
                else if (compressionMode == PackageCompressionMode.LZ)
                {
                    var compressor = new SeldaVik.Core.IO.Compression.LZF();
                    // The output buffer is twice the input size; only the first compressedLength
                    // bytes are data.
                    data = new byte[uncompressedData.Length * 2];
                    compressedLength = compressor.Compress(uncompressedData, uncompressedData.Length, data, data.Length);
                }
                else if (compressionMode == PackageCompressionMode.Snappy)
                {
                    data = SeldaVik.Core.IO.Compression.SnappyCodec.Compress(uncompressedData, 0, uncompressedData.Length);
                    compressedLength = data.Length;
                }
                else
                {
                    throw new InvalidOperationException("Invalid compression mode");
                }
                return data;
        }

        public static byte[] PackItems(params PackageItem[] items)
        {
            var itemCount = items.Length;

            // The tables follow the header directly: infos start at the header size, and location
            // entries start after itemCount infos.
            var archiveHeader = new PackageFileHeader
            {
                Magic = PackageConstants.Magic,
                Version = PackageConstants.Version1,
                ItemCount = items.Length,
                ItemsInfoLocation = Marshal.SizeOf<PackageFileHeader>(),
                ItemsDataTableLocation = Marshal.SizeOf<PackageFileHeader>() + Marshal.SizeOf<PackageItemInfo>() * itemCount
            };

            var packageInfos = new List<PackageItemInfo>();
            var itemLocations = new List<PackageItemLocationEntry>();
            var dataArrays = new List<byte[]>();

            var dataLocation = archiveHeader.ItemsDataTableLocation + Marshal.SizeOf<PackageItemLocationEntry>() * itemCount;

            for (int i = 0; i < items.Length; i++)
            {
                var packageInfo = items[i].Info;
                int compressedLength;
                var compressedData = GetCompressedData(items[i].Data, ref packageInfo.CompressionMode, out compressedLength);
                var itemLocationEntry = new PackageItemLocationEntry { Size = compressedLength, Location = dataLocation };
                packageInfos.Add(packageInfo);
                itemLocations.Add(itemLocationEntry);
                dataArrays.Add(compressedData);
                // After the loop dataLocation equals the total byte length of the package, which
                // sizes the stream below.
                dataLocation += compressedLength;
            }

            using (var stream = new DataStream(dataLocation, true, true))
            {
                stream.Write(archiveHeader);
                stream.WriteRange(packageInfos.ToArray());
                stream.WriteRange(itemLocations.ToArray());

                for (int i = 0; i < itemCount; i++)
                {
                    // Only Size bytes are written, which drops the unused tail of an LZ buffer.
                    stream.WriteRange(dataArrays[i], 0, (int)itemLocations[i].Size);
                }

                stream.Position = 0;
                return stream.ReadRange<byte>((int)stream.Length);
            }
        }
    }
}
