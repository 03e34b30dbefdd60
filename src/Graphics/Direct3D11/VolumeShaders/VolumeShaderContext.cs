/*
 * Holds the state for a chain of 3D volume shader passes: the initial volume, the latest pass
 * output, the output size on three axes, and every pass output so far. SetInitial starts a run and
 * empties the result list. Each SetLastTexture call appends one result, and GetPassResult reads
 * results back by position. The delegates built by VolumeEffectActionFactory read these properties
 * to fill effect variables.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders
{
    public sealed class VolumeShaderContext
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        Texture3dReadView initialTexture;
        Texture3dReadView previousTexture;
        Int3 currentOutputSize;

        /// <summary>
        /// Indices follow the order of SetLastTexture calls made since the last SetInitial.
        /// </summary>
        List<Texture3dReadView> previousPassResults = new List<Texture3dReadView>();

        public VolumeShaderContext(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        public Texture3dReadView InitialTexture
        {
            get { return this.initialTexture; }
        }

        public Texture3dReadView PreviousTexture
        {
            get { return this.previousTexture; }
        }

        public Int3 OutputSize
        {
            get { return this.currentOutputSize; }
        }

        public Format PreviousTextureFormat
        {
            // Falls back to R8G8B8A8_UNorm when no texture has been set yet.
            get { return previousTexture == null ? Format.R8G8B8A8_UNorm : previousTexture.Format; }
        }

        public void SetInitial(Texture3dReadView texture)
        {
            this.initialTexture = texture;
            // The first pass sees the initial volume as its previous input.
            this.previousTexture = texture;
            previousPassResults.Clear();
        }

        public void SetLastTexture(Texture3dReadView previous)
        {
            this.previousTexture = previous;
            previousPassResults.Add(previous);
        }

        public void SetOutputSize(Int3 size)
        {
            currentOutputSize = size;
        }

        public ShaderResourceView GetPassResult(int index)
        {
            // Returns null for negative or too-large indices, and the factory turns that null into
            // a zero pointer.
            if (index < 0 || index >= previousPassResults.Count)
            {
                return null;
            }

            return previousPassResults[index].View;
        }
    }
}
