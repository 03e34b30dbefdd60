/*
 * Blurs a liquid depth texture together with a color texture on the GPU. Apply sizes one
 * LiquidDepthBlur to the input depth, copies the blur parameters onto it, runs it, and returns the
 * effect's depth and color textures. Its shaders are obtained from the device's shader collection
 * factory and returned to it in Dispose, after the effect that uses them has been disposed.
 */
using System;

using SharpDX;

using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LiquidDepthBlurNode :IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        LiquidDepthBlur effect = null;
        LiquidDepthShaders shaders;

        public LiquidDepthBlurNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;

            
            // Unlike the other nodes, this call gives the factory a delegate that constructs the
            // LiquidDepthShaders for this device, alongside the storage mode.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LiquidDepthShaders>(() => { return new LiquidDepthShaders(this.graphicsDevice); }, SchaderCollectionStorage.Default);
            this.effect = new LiquidDepthBlur(this.graphicsDevice,this.shaders);


        }
        [Metadata("flt.library.graphics.direct3d11.generators.liquiddepthblur", "LiquidDepthBlur", "Direct3D11", SubCategory = "Generators", Author = "daldetro", Help = "")]
        [Operator(false)]
        public void Apply(out Texture2dReadView depth, out Texture2dReadView color, Texture2dReadView inputDepth, Texture2dReadView inputColor,
                                    float worldRadius = 20.0f, 
                                    float scale = 10.0f, 
                                    float falloff = 2.0f, 
                                    float maximumRadius = 8.0f,
                                    float manualBlend = 0.0f)
        {
            // Only the depth input is required; a null color input is still passed to the effect.
            if (inputDepth == null)
            {
                depth = null;
                color = null;
                return;
            }

            // The size follows the input depth on every call, so the output textures track input
            // resolution changes.
            this.effect.SetSize(graphicsDevice.GraphicsContext,inputDepth.Size);
            this.effect.WorldRadius = worldRadius;
            this.effect.Scale = scale;
            this.effect.FallOff = falloff;
            this.effect.MaxRadius = maximumRadius;
            this.effect.ManualBlend = manualBlend;

            // Parameters are assigned before Apply so this run uses the values from this call.
            this.effect.Apply(this.graphicsDevice.GraphicsContext,inputDepth,inputColor);
            depth = this.effect.Depth;
            color = this.effect.Color;
        }

        public void Dispose()
        {
            // The effect is disposed before the shared shaders are released, since it uses them.
            this.effect.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

    }
}
