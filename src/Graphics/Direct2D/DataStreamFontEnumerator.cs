using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.DirectWrite;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Walks a collection key of 4-byte font indexes and hands out one font file per index, each
    /// referring back to the loader with its index as the file key
    /// </summary>
    [ComVisible(false)]
    public class DataStreamFontEnumerator : CallbackBase, FontFileEnumerator
    {
        private readonly Factory factory;
        private readonly FontFileLoader loader;
        private readonly DataStream keyStream;
        private FontFile currentFontFile;

        public DataStreamFontEnumerator(Factory factory, FontFileLoader loader, DataPointer collectionKey)
        {
            this.factory = factory;
            this.loader = loader;
            this.keyStream = new DataStream(collectionKey.Pointer, collectionKey.Size, true, false);
        }

        bool FontFileEnumerator.MoveNext()
        {
            bool moveNext = keyStream.RemainingLength != 0;
            if (moveNext)
            {
                if (currentFontFile != null)
                    currentFontFile.Dispose();

                currentFontFile = new FontFile(factory, keyStream.PositionPointer, 4, loader);
                keyStream.Position += 4;
            }
            return moveNext;
        }

        /// <summary>
        /// DirectWrite releases the file it is given, so a reference is added for it.
        /// </summary>
        FontFile FontFileEnumerator.CurrentFontFile
        {
            get
            {
                ((IUnknown)currentFontFile).AddReference();
                return currentFontFile;
            }
        }
    }
}
