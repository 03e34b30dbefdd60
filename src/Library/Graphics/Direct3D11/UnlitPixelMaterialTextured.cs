/*
 * Exposes an unlit textured material as a graph operator. The constructor makes one
 * UnlitTexturedMaterial on the device. Self binds a texture view, a sampler and a tint color onto
 * it and returns that same instance, and Dispose releases it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [global::SeldaVik.Runtime.Attributes.ServiceImporter()]
    [ComVisible(false)]
    public class UnlitPixelMaterialTextured : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UnlitTexturedMaterial material;
        
        /// <summary>
        /// Throws on a null device, so the material is created only from a non-null device.
        /// </summary>
        public UnlitPixelMaterialTextured(Direct3D11GraphicsDevice graphicsDevice)
        {
            if ((graphicsDevice == null))
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.material = new UnlitTexturedMaterial(graphicsDevice);
        }
        
        [global::SeldaVik.Runtime.Attributes.Operator(false)]
        [global::SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.pixelmaterials.unlittextured", "UnlitTextured", "Direct3D11", SubCategory="PixelMaterials", Author="daldetro", Help="")]
        public IDirect3D11PixelMaterial Self(Texture2dReadView readView, SamplerState samplerState, [Default(1F)]Color4 color)
        {
            // Each call reuses one instance, so the new view, sampler and color replace the
            // previous ones for every holder of an earlier result.
            this.material.InputTexture = readView;
            this.material.InputSampler = samplerState;
            this.material.Color = color;
            return this.material;
        }
        
        public void Dispose()
        {
            // SafeDispose nulls the field, so Dispose is idempotent.
            Utilities.SafeDispose<UnlitTexturedMaterial>(ref material);
        }
    }
}
