/*
 * Exposes an unlit solid-color material with a clip sphere as a graph operator. One
 * UnlitSolidColorWithClipSphereMaterial is built on the device at construction. Self fills its
 * data with a color and a bounding sphere and returns that same instance, and Dispose releases it.
 * Later calls to Self change the object returned by earlier calls.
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
    public class UnlitPixelMaterialClipSphere : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UnlitSolidColorWithClipSphereMaterial material;
        
        public UnlitPixelMaterialClipSphere(Direct3D11GraphicsDevice graphicsDevice)
        {
            if ((graphicsDevice == null))
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.material = new UnlitSolidColorWithClipSphereMaterial(graphicsDevice);
        }
        
        [global::SeldaVik.Runtime.Attributes.Operator(false)]
        [global::SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.pixelmaterials.unlitclipsphere", "UnlitClipSphere", "Direct3D11", SubCategory="PixelMaterials", Author="daldetro", Help="")]
        public IDirect3D11PixelMaterial Self([Default(1F)]Color4 color, BoundingSphere boundingSphere)
        {
            // Starting from default means any MaterialData field not set below is zeroed on every
            // call rather than kept from the previous one.
            UnlitSolidColorWithClipSphereMaterial.MaterialData m = default(UnlitSolidColorWithClipSphereMaterial.MaterialData);
            m.color = color;
            m.boundingSphere = boundingSphere;
            // The whole struct is assigned at once, so the color and sphere reach the material
            // together through the Data setter instead of field by field.
            this.material.Data = m;
            return this.material;
        }
        
        public void Dispose()
        {
            // SafeDispose nulls the field, so a repeated Dispose does nothing.
            Utilities.SafeDispose<UnlitSolidColorWithClipSphereMaterial>(ref material);
        }
    }
}
