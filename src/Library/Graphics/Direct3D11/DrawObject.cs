/*
 * Builds a render-layer command that draws one object from a vertex source and a pixel material.
 * SolidColor stores its inputs in instance fields, packs the glow, shadow, shading and reflection
 * choices into a stencil bit mask, and returns a command bound to Draw. Draw reads those fields
 * when the command runs. A later SolidColor call on the same instance therefore also changes what
 * an earlier returned command draws.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using SharpDX.DXGI;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SharpDX.Direct3D;
using SeldaVik.Runtime.Attributes;

using SeldaVik;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Graphics.RenderPipeline;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
	[ServiceImporter()]
	public class DrawObject: IDisposable
	{
        Direct3D11GraphicsDevice graphicsDevice;

		public DrawObject(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) {
				throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.renderpipeline.drawobject", "DrawObject", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help="")]
        [Operator()]
        public RenderLayerItem SolidColor (
				[Default(true)] bool Enabled,
                IDirect3D11VertexSource vertexSource,
                IDirect3D11PixelMaterial pixelMaterial,
                bool disableFaceCulling,
                GlowPassMode glowMode,
                bool receiveShadow = true,
                bool forceUnlit = false,
                bool receivePlaneReflection = true)
        {
            enabled = Enabled;
            this.vertexSource = vertexSource;
            this.pixelMaterial = pixelMaterial;
            this.disableFaceCulling = disableFaceCulling;

            // PixelWrite is always set and each option may add one bit. Example: glowMode Force,
            // receiveShadow true, forceUnlit false and receivePlaneReflection true give PixelWrite
            // | ForceToGlowPass | AddPlanarReflection. A glowMode other than Force or Ignore adds
            // no glow bit.
            stencil = StencilMaterialBits.PixelWrite;

            if (glowMode == GlowPassMode.Force)
                stencil |= StencilMaterialBits.ForceToGlowPass;
            if (glowMode == GlowPassMode.Ignore)
                stencil |= StencilMaterialBits.IgnoreInGlowPass;
            if(!receiveShadow)
                stencil |= StencilMaterialBits.DisableShadowReceive;
            if(forceUnlit)
                stencil |= StencilMaterialBits.NoShading;
            if(receivePlaneReflection)
                stencil |= StencilMaterialBits.AddPlanarReflection;

            return RenderLayerItem.Command("Draw Object", Draw);
        }

        IDirect3D11VertexSource vertexSource;
        IDirect3D11PixelMaterial pixelMaterial;
        bool enabled;
        bool disableFaceCulling;
        StencilMaterialBits stencil;

        void Draw(RenderLayerContext layerContext)
        {
            // A disabled command, or one with no source or material, returns before touching any
            // device state.
            if (!enabled)
                return;

            if (vertexSource == null || pixelMaterial == null)
                return;

            // Options depend on the render phase, so they are fetched on each draw.
            // CheckPixelMaterialOptions can adjust them through ref and fills the result that
            // selects the pixel shader. If it returns false, nothing is prepared and no state is
            // changed.
            PixelMaterialOptions pm = pixelMaterial.GetMaterialOptions(layerContext.RenderPhase);
            VertexSourceResult resut;

            // soruce ile pixelin options'i uygunlugunu kontrol et.
            if(vertexSource.CheckPixelMaterialOptions(ref pm, out resut))
            {
                // uygun olan soruce pixelde kullanilacak shader i al
                PixelShaderResource ps = pixelMaterial.GetPixelShader(ref resut, layerContext.RenderPhase);

                // rasterizer bind gerekiyorsa
                if (disableFaceCulling)
                {
                    // The no-cull state is set directly on the device context, and RestoreState
                    // undoes it at the end only when culling was disabled.
                    RasterizerState rasterizerNoFaceCull = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
                    ((DeviceContext)layerContext.GraphicsContext).Rasterizer.State = rasterizerNoFaceCull;
                }

                // The previous stencil reference is saved so the material bits apply only while
                // this object is prepared; the next object sees the old value again.
                int mask = layerContext.GraphicsContext.GetStencilReference();
                layerContext.GraphicsContext.SetStencilReference((int)stencil);
                  
                // material & source prepare
                pixelMaterial.Prepare(layerContext);
                // The source receives the pixel shader chosen for it. Cleanup then runs in reverse
                // order, source first and material last.
                vertexSource.Prepare(layerContext, ps);

                // clean
                vertexSource.Clean(layerContext);
                pixelMaterial.Clean(layerContext);

                layerContext.GraphicsContext.SetStencilReference(mask);

                // state restore
                if (disableFaceCulling)
                    layerContext.GraphicsContext.RestoreState();
            }
        }

        /// <summary>
        /// The device given to the constructor is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
	}
}
