/*
 * Wraps two native objects from the Gist_x64 library behind one disposable object: a chroma
 * analyser sized by frame size and sample rate, and a chord detector. The constructor creates both
 * handles and Dispose frees both, so any other call into the library needs a handle obtained
 * between those two points. Each call goes through a P/Invoke declaration that takes the handle as
 * its first argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace SeldaVik.Core.Multimedia.Audio
{
    /// <summary>
    /// Detects chords from a fixed streams of mono float samples
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Really IDisposable only relates to unmanaged resources")]
    [ComVisible(false)]
    public class ChromaChordDetector : IDisposable
    {
        private static class NativeMethodsx64
        {
            [DllImport("Gist_x64")]
            public static extern System.IntPtr CreateChroma(int frameSize, int sampleRate);

            [DllImport("Gist_x64")]
            public static extern void DeleteChroma(System.IntPtr nativePointer);

            [DllImport("Gist_x64")]
            public static extern void ProcessFrame(IntPtr nativePointer, IntPtr audioData, int sampleCount);

            [DllImport("Gist_x64")]
            public static extern void GetChromagram(IntPtr nativePointer, IntPtr data);

            [DllImport("Gist_x64")]
            public static extern bool isReady(IntPtr nativePointer);

            [DllImport("Gist_x64")]
            public static extern System.IntPtr CreateChordDetector();

            [DllImport("Gist_x64")]
            public static extern void DeleteChordDetector(System.IntPtr nativePointer);

            [DllImport("Gist_x64")]
            public static extern ChordResult DetectChords(IntPtr nativePointer, IntPtr audioData);
        }

        public struct ChordResult
        {
            public int rootNote;
            public int Quality;
            public int Intervals;
        }

        IntPtr chromaPointer;
        IntPtr chordPointer;
        int frameSize;

        /// <summary>
        /// Twelve slots, one per pitch class of a chroma vector. ChromaData hands out this same
        /// array as a read-only view, so callers see any later writes without a copy.
        /// </summary>
        double[] chromaData = new double[12];
        public IReadOnlyList<double> ChromaData { get { return chromaData; } }

        public ChromaChordDetector(int frameSize, int sampleRate)
        {
            this.frameSize = frameSize;
            chromaPointer = NativeMethodsx64.CreateChroma(this.frameSize, sampleRate);
            chordPointer = NativeMethodsx64.CreateChordDetector();
        
        }

        public void Dispose()
        {
            // Both handles are released under one check on chordPointer and then zeroed, so a
            // second Dispose call does nothing.
            if (chordPointer != System.IntPtr.Zero)
            {
                NativeMethodsx64.DeleteChroma(chromaPointer);
                NativeMethodsx64.DeleteChordDetector(chordPointer);
                chromaPointer = System.IntPtr.Zero;
                chordPointer = System.IntPtr.Zero;
            }
        }

    }
}
