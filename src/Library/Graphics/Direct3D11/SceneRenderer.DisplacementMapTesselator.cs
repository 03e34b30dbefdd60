/*
 * Configures one displacement-map tessellator, created with the graphics device, and returns that
 * same object from every Flat call after overwriting its enabled flag, mode, displacement texture
 * and factors. Since the instance is shared, every holder of a returned tessellator sees the
 * settings of the latest call. Dispose releases it.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Node that configures one shared displacement-map tessellator and hands out that same
    /// instance on every call.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class DisplacementTextureTesselators : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice = null;

        private DisplacementMapTesselator tesselator;

        public DisplacementTextureTesselators(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.tesselator = new DisplacementMapTesselator(this.graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.forward.tesselator", "Tesselator", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IDirect3D11Tesselator Flat(
            [Default(TesselationMode.Flat)]
            TesselationMode tesselationMode,
            float tesselationFactor = 1.0f,
            float mipLevel = 1f / 10,
            float scale = 1.0f,
            [Order(5)]
            Texture2dReadView displacementMapTexture = null,
            [Order(6)]
            bool enabled = true)
        {
            // Each call overwrites all settings in place with no change check, so a null
            // displacement texture also replaces an earlier one.
            this.tesselator.Enabled = enabled;
            this.tesselator.TesselationMode = tesselationMode;
            this.tesselator.DisplacementMapTexture = displacementMapTexture;

            // Update the tesselator properties
            this.tesselator.Factors.tesselFactors = new Vector4(tesselationFactor);
            // The single tessellationFactor argument was spread to all four components just above,
            // so 2 becomes (2, 2, 2, 2); the mip level defaults to 0.1.
            this.tesselator.Factors.heightMapMipLevel = mipLevel;
            this.tesselator.Factors.heightScale = scale;

            return this.tesselator;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The same instance Flat hands out is disposed here, so every tessellator it returned
            // is released together.
            Core.Utilities.SafeDispose(ref this.tesselator);
        }

        #endregion

        #region Helper
        /// <summary>
        /// Same layout as the tessellator factors: four factors, then mip level and height scale.
        /// </summary>
        struct cbFactors
        {
            public Vector4 tesselFactors;
            public float heightMapMipLevel;
            public float heightScale;
        }
        #endregion
    }
}
