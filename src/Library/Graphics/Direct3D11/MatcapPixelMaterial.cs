/*
 * Exposes a matcap pixel material as a graph operator. The constructor builds one MatcapMaterial
 * on the given device. Self copies a texture view, a sampler, a color and two flip flags onto that
 * same instance and returns it, and Dispose releases it. Because Self hands back one shared
 * object, each call overwrites the settings seen by anyone holding an earlier result.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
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
    public class MatcapPixelMaterial : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private MatcapMaterial material;
        
        /// <summary>
        /// Rejects a null device before creating the material, so the material field is non-null
        /// from construction until Dispose.
        /// </summary>
        public MatcapPixelMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if ((graphicsDevice == null))
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.material = new MatcapMaterial(graphicsDevice);
        }
        
        [global::SeldaVik.Runtime.Attributes.Operator(false)]
        [global::SeldaVik.Runtime.Attributes.Metadata("flt.library.graphics.direct3d11.pixelmaterials.matcap", "Matcap", "Direct3D11", SubCategory="PixelMaterials", Author="daldetro", Help="")]
        public IDirect3D11PixelMaterial Self(Texture2dReadView readView, SamplerState samplerState, [Default(1F)] Color4 color, bool flipY, bool flipNormal)
        {
            this.material.InputTexture = readView;
            this.material.InputSampler = samplerState;
            this.material.Color = color;
            this.material.FlipY = flipY;
            this.material.FlipNormal = flipNormal;
            return this.material;
        }
        
        public void Dispose()
        {
            // SafeDispose also nulls the field, so a repeated Dispose does nothing.
            Utilities.SafeDispose<MatcapMaterial>(ref material);
        }
    }
}
