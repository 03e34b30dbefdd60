/*
 * Mirrors a CPU-side Spread of structs into a GPU dynamic structured buffer. SetSpread only stores
 * the reference, and Update uploads the current slices, growing the buffer when the spread has
 * outgrown it. The buffer never shrinks. ElementCount reports the spread's slice count, not the
 * buffer's capacity.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SpreadDynamicBuffer<TStruct> : IDisposable where TStruct : struct
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        Spread<TStruct> spread;
        DynamicStructuredBuffer buffer;
        StructuredBufferReadView readView;

        public SpreadDynamicBuffer( Direct3D11GraphicsDevice graphicsDevice, int initialCount = 32 )
        {
            this.graphicsDevice = graphicsDevice;

            buffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<TStruct>(initialCount);
            readView = buffer.AcquireReadView();
        }

        public void SetSpread(Spread<TStruct> spread)
        {
            this.spread = spread;
        }

        // count
        public int ElementCount
        {
            // Zero when no spread has been set.
            get { return spread == null ? 0 : spread.SliceCount; }
        }

        // read view
        public StructuredBufferReadView ReadView
        {
            // Replaced when Update grows the buffer, so read this after Update rather than keeping
            // an older view.
            get { return readView; }
        }

        public Spread<TStruct> InnerSpread
        {
            get { return spread; }
        }

        
        public void Update( Direct3D11GraphicsContext graphicsContext )
        {
            // With no spread set, nothing is uploaded and the buffer keeps its previous contents.
            if (spread != null)
            {
                // resize if needed
                if (spread.SliceCount > buffer.ElementCount)
                {
                    // Releases the old view and buffer before replacing them. For example, a
                    // 32-element buffer and a 50-slice spread give a new 50-element buffer, and a
                    // later 40-slice spread reuses it.
                    Dispose();

                    buffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<TStruct>(spread.SliceCount);
                    readView = buffer.AcquireReadView();
                }

                
                graphicsContext.WriteStructuredBuffer(buffer, spread.Buffer, spread.SliceCount);
            }
        }
        
        public void Dispose()
        {
            // The view was acquired from the buffer, so it is released first.
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref buffer);
        }
    }
}
