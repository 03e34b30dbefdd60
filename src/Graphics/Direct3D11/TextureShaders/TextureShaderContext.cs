/*
 * Holds the state that a chain of 2D texture shader passes reads during one run: the initial input
 * texture, the output of the latest pass, the current output size, and every pass output so far,
 * in order. SetInitial starts a run and clears the recorded outputs. Each SetLastTexture call then
 * adds one result, so GetPassResult(n) returns the view of the n-th result recorded since then.
 * PassIndex and RepeatIndex are public counters that this class never changes itself.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders
{
    public sealed class TextureShaderContext
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        Texture2dReadView initialTexture;
        Texture2dReadView previousTexture;
        Size2 currentOutputSize;

        public int PassIndex;
        public int RepeatIndex;

        /// <summary>
        /// Grows by one on each SetLastTexture call and is emptied only by SetInitial, so an index
        /// counts results since the last SetInitial.
        /// </summary>
        List<Texture2dReadView> previousPassResults = new List<Texture2dReadView>();

        public TextureShaderContext(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        public Texture2dReadView InitialTexture
        {
            get { return this.initialTexture; }
        }

        public Texture2dReadView PreviousTexture
        {
            get { return this.previousTexture; }
        }

        public Size2 OutputSize
        {
            get { return this.currentOutputSize; }
        }

        public Format PreviousTextureFormat
        {
            // Before any texture has been set, this falls back to R8G8B8A8_UNorm instead of
            // reading through null.
            get { return previousTexture == null ? Format.R8G8B8A8_UNorm : previousTexture.Format; }
        }

        public void SetInitial(Texture2dReadView texture)
        {
            this.initialTexture = texture;
            // Previous starts out as the initial texture, so the first pass sees the source itself
            // as its previous input.
            this.previousTexture = texture;
            previousPassResults.Clear();
        }

        public void SetLastTexture(Texture2dReadView previous)
        {
            this.previousTexture = previous;
            previousPassResults.Add(previous);
        }

        public void SetOutputSize(Size2 size)
        {
            currentOutputSize = size;
        }

        public ShaderResourceView GetPassResult(int index)
        {
            // An out-of-range index gives null instead of throwing; with two recorded results, for
            // example, index 2 or -1 returns null.
            if (index < 0 || index >= previousPassResults.Count)
            {
                return null;
            }

            return previousPassResults[index].View;
        }
    }
}
