#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

#endregion


namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// Represents a custom font loader
    /// </summary>
    [ComVisible(false)]
    public class DelegateFontLoader : CallbackBase, FontCollectionLoader, FontFileLoader
    {
        // The user of the DelegateFontLoader may supply us with readers for additional font files
        private readonly List<DataStreamFontReader> fontReaders = new List<DataStreamFontReader>();

        // Font enumerators created by this loader
        private readonly List<DataStreamFontEnumerator> fontEnumerators = new List<DataStreamFontEnumerator>();

        // Use the listed font files as a "collection key" for this loader to identify it in the font
        // access layer. Generate our collection keys by storing an (unmanaged) list of 32b indexes into
        // our font readers list. Microsoft's sample uses a list of fully qualified names to identify font
        // files (For example: D:\\Fonts\\Montserrat.ttf). We're using just indexes, but it'd be a better
        // idea to use hash of a file (if we can avoid opening it more than once), that'd allow relocation of 
        // whole directory tree without a danger of having other application's fonts confused with ours.

        // The problem with this is that SharpDX's creation of file readers and enumerators is not exposed
        // to its user.
        private readonly DataStream keyStream;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DelegateFontLoader" /> class.
        /// </summary>
        /// <param name="directWriteFactory">The direct write factory.</param>
        /// <param name="streams"> </param>
        /// <exception cref="System.ArgumentNullException">directWriteFactory</exception>
        public DelegateFontLoader(Factory directWriteFactory, params DataStream[] streams)
        {
            // A null factory is rejected before anything is registered with it, so a failed
            // construction leaves no loader registered.
            if (directWriteFactory == null)
            {
                throw new ArgumentNullException("directWriteFactory");
            }

            this.directWriteFactory = directWriteFactory;

            // Reader i wraps streams[i], so the order of the streams fixes each font's index in
            // the collection key.
            for (int i = 0; i < streams.Length; i++)
            {
                fontReaders.Add(new DataStreamFontReader(streams[i]));
            }

            // The collection key is 4 bytes per font holding the ints 0..n-1; three fonts give a
            // 12-byte key of 0, 1, 2. No streams give an empty key.
            keyStream = new DataStream(4 * fontReaders.Count, true, true);
            for (int i = 0; i < fontReaders.Count; i++)
            {
                keyStream.Write(i);
            }
            // Rewound so the key is read from its first index when it is handed to DirectWrite.
            keyStream.Position = 0;

            // Both registrations come last, after the readers and key exist, because the factory
            // may call back into this loader from then on.
            directWriteFactory.RegisterFontFileLoader(this);
            directWriteFactory.RegisterFontCollectionLoader(this);
        }

        /// <summary>
        /// The same key stream is returned on every call, so its position is shared by all users.
        /// </summary>
        public DataStream Key
        {
            get { return keyStream; }
        }

        // Factory used with this loader
        private readonly Factory directWriteFactory;

        /// <summary>
        ///     Forms a font loader using all *.ttf files in the given directory.
        /// </summary>
        /// <param name="directWriteFactory"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DelegateFontLoader FromFolder(Factory directWriteFactory, string path)
        {
            // Only *.ttf files directly in the folder are taken; the file order from GetFiles
            // decides each font's index.
            var fontfiles = Directory.GetFiles(path, "*.ttf");
            var list = new List<DataStream>();
            foreach (var fontfile in fontfiles)
            {
                var bytes = File.ReadAllBytes(fontfile);
                var ds = new DataStream(bytes.Length, true, true);
                ds.Write(bytes, 0, bytes.Length);
                // Rewound so the font reader starts at the first byte of the file.
                ds.Position = 0;
                list.Add(ds);
            }
            return new DelegateFontLoader(directWriteFactory, list.ToArray());
        }

        public static DelegateFontLoader FromBinaryData(Factory directWriteFactory, byte[] data, int offset,
            int length)
        {
            // Capacity is the whole array, while only length bytes from offset are copied in.
            DataStream ds = new DataStream(data.Length, true, true);
            ds.WriteRange(data, offset, length);
            ds.Position = 0;
            return new DelegateFontLoader(directWriteFactory, ds);
        }

        public static DelegateFontLoader FromAssemblyResource(Factory directWriteFactory, Assembly assembly)
        {
            List<DataStream> fonts = new List<DataStream>();
            foreach (string res in assembly.GetManifestResourceNames())
            {
                // Resources are chosen by name suffix alone, and their order in the manifest
                // decides each font's index.
                if (res.EndsWith(".ttf") || res.EndsWith(".otf"))
                {
                    byte[] fontBytes = Utilities.ReadStream(assembly.GetManifestResourceStream(res));
                    DataStream ds = new DataStream(fontBytes.Length, true, true);
                    ds.Write(fontBytes, 0, fontBytes.Length);
                    ds.Position = 0;
                    fonts.Add(ds);
                }
            }
            return new DelegateFontLoader(directWriteFactory, fonts.ToArray());
        }

        public static FontCollection CreateFontCollection(Factory directWriteFactory, DelegateFontLoader fontLoader)
        {
            // DirectWrite passes fontLoader.Key back to CreateEnumeratorFromKey to list this
            // loader's fonts.
            return new FontCollection(directWriteFactory, fontLoader, fontLoader.Key);
        }

        FontFileEnumerator FontCollectionLoader.CreateEnumeratorFromKey(Factory factory, DataPointer collectionKey)
        {
            var enumerator = new DataStreamFontEnumerator(factory, this, collectionKey);
            // Each enumerator is kept in fontEnumerators, so the list grows with every collection
            // built from this loader.
            fontEnumerators.Add(enumerator);
            // After creating an enumerator, increment the reference count of the loader:
            // "The font collection loader must hold a strong reference to the factory until it receives notification of the release of the 
            //  enumerator or a call to ReleaseFontCollection." - from IDWriteFontCollectionLoader
            // We will decremend it when we'll release the enumerator
            ((IUnknown)this).AddReference();
            return enumerator;
        }

        FontFileStream FontFileLoader.CreateStreamFromKey(DataPointer fontFileReferenceKey)
        {
            // Normally, a font loader would use fontFileReferenceKey to pick up a file.
            // Here we're already know which file this is going to be. See the comment at the beininng of the class.

            int fontReaderId = Utilities.Read<int>(fontFileReferenceKey.Pointer);
            // The value read from the key must be an index written into the key stream, 0 to
            // fontReaders.Count - 1; any other value fails at the list lookup below.
            ((IUnknown)this).AddReference();

            return fontReaders[fontReaderId];
        }
    }
}
