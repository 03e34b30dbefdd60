using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.DirectWrite;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Font file stream over a font held whole in a <see cref="DataStream"/>
    /// </summary>
    [ComVisible(false)]
    public class DataStreamFontReader : CallbackBase, FontFileStream
    {
        private readonly DataStream stream;

        public DataStreamFontReader(DataStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The font is in memory already, so a fragment is a pointer into it and needs no release.
        /// </summary>
        void FontFileStream.ReadFileFragment(out IntPtr fragmentStart, long fileOffset, long fragmentSize, out IntPtr fragmentContext)
        {
            lock (this)
            {
                fragmentContext = IntPtr.Zero;
                stream.Position = fileOffset;
                fragmentStart = stream.PositionPointer;
            }
        }

        void FontFileStream.ReleaseFileFragment(IntPtr fragmentContext)
        {
        }

        long FontFileStream.GetFileSize()
        {
            return stream.Length;
        }

        long FontFileStream.GetLastWriteTime()
        {
            return 0;
        }
    }
}
