/*
 * Pins an encoded audio buffer in managed memory and turns it into BASS memory streams, and
 * declares the native BASS calls the player uses. The constructor pins the region's array,
 * CreateChannel hands BASS the pinned address moved forward by the region offset, and Dispose
 * releases the pin. The nested Bass class wraps the position calls so callers read positions and
 * lengths in bytes and seek in seconds.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// An encoded audio file held in memory; each channel made from it is a BASS stream that reads
    /// the pinned bytes, so they stay pinned until Dispose.
    /// </summary>
    [ComVisible(false)]
    public class AudioData : IDisposable
    {
        /// <summary>
        /// Pins the whole backing array, not just the region, so its address cannot move while BASS
        /// reads from it.
        /// </summary>
        private GCHandle pin;
        private readonly int offset;
        private readonly int length;

        public AudioData(ref ByteArrayRegion region)
        {
            pin = GCHandle.Alloc(region.Data, GCHandleType.Pinned);
            offset = region.Offset;
            length = region.Length;
        }

        public AudioChannel CreateChannel()
        {
            // The array start plus the region offset, after which BASS gets offset 0 and the
            // region length; a region at offset 100 of length 5000 is read from byte 100 through
            // byte 5099.
            IntPtr start = IntPtr.Add(pin.AddrOfPinnedObject(), offset);
            return new AudioChannel(Bass.BASS_StreamCreateFile(true, start, 0, length, 0));
        }

        public void Dispose()
        {
            // Free clears the handle held in this field, so a second Dispose finds it unallocated
            // and does nothing.
            if (pin.IsAllocated)
                pin.Free();
        }

        /// <summary>
        /// The calls into the native BASS library that the player makes.
        /// </summary>
        public static class Bass
        {
            private const string Library = "bass";
            /// <summary>
            /// Mode value passed to the position calls so that they count in bytes.
            /// </summary>
            private const int BASS_POS_BYTE = 0;

            [DllImport(Library)]
            public static extern bool BASS_Init(int device, int freq, int flags, IntPtr win, IntPtr clsid);

            [DllImport(Library)]
            public static extern int BASS_StreamCreateFile(bool mem, IntPtr file, long offset, long length, int flags);

            [DllImport(Library)]
            public static extern bool BASS_StreamFree(int handle);

            [DllImport(Library)]
            public static extern bool BASS_ChannelPlay(int handle, bool restart);

            [DllImport(Library)]
            public static extern bool BASS_ChannelPause(int handle);

            [DllImport(Library)]
            public static extern double BASS_ChannelBytes2Seconds(int handle, long pos);

            [DllImport(Library)]
            private static extern long BASS_ChannelSeconds2Bytes(int handle, double pos);

            [DllImport(Library, EntryPoint = "BASS_ChannelGetPosition")]
            private static extern long ChannelGetPosition(int handle, int mode);

            [DllImport(Library, EntryPoint = "BASS_ChannelGetLength")]
            private static extern long ChannelGetLength(int handle, int mode);

            [DllImport(Library, EntryPoint = "BASS_ChannelSetPosition")]
            private static extern bool ChannelSetPosition(int handle, long pos, int mode);

            public static long BASS_ChannelGetPosition(int handle)
            {
                return ChannelGetPosition(handle, BASS_POS_BYTE);
            }

            public static long BASS_ChannelGetLength(int handle)
            {
                return ChannelGetLength(handle, BASS_POS_BYTE);
            }

            /// <summary>
            /// Converts the seconds to a byte position for this channel first, then seeks in bytes.
            /// </summary>
            public static bool BASS_ChannelSetPosition(int handle, double seconds)
            {
                return ChannelSetPosition(handle, BASS_ChannelSeconds2Bytes(handle, seconds), BASS_POS_BYTE);
            }
        }
    }
}
