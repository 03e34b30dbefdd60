/*
 * Pairs blend, rasterizer and depth-stencil states taken from the three preset collections into
 * seven ready-made RenderState combinations, looked up by the int value of RenderStatePreset. It
 * only borrows those state objects and has no Dispose, so its combinations stay usable only while
 * the three collections passed in are not disposed.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CombinedRenderStates
	{
		private RenderState[] defaultStates;
		
		public CombinedRenderStates( BlendStates blendStates, RasterizerStates rasterizerStates, DepthStencilStates depthStencilStates )
		{
			if( blendStates == null ) throw new ArgumentNullException("blendStates");
			if( rasterizerStates == null ) throw new ArgumentNullException("rasterizerStates");
			if( depthStencilStates == null ) throw new ArgumentNullException("depthStencilStates");
			
			// Every index from 0 to 6 is assigned below, in no fixed order, so no slot is left
			// null, and any preset value above 6 throws in GetState.
			const int MaximumCount = 7;
			
			this.defaultStates = new RenderState[ MaximumCount ];
			
			// Opaque, back-face culled, depth tested and written.
			this.defaultStates[0] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.NoBlending ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.BackCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadWrite ) };
			
			this.defaultStates[6] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.NoBlending ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.NoCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadWrite ) };
			
			// Alpha blended with depth off and no culling, so draw order alone decides what ends
			// up on top.
			this.defaultStates[2] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.Normal ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.NoCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.Disabled ) };
			
			// Alpha blended with depth read-only, so blended surfaces are hidden by nearer opaque
			// ones without hiding each other.
			this.defaultStates[1] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.Normal ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.BackCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadOnly ) };
			
			this.defaultStates[3] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.NoBlending ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.NoCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.Disabled ) };
			
			// Additive with depth off; addition does not depend on order, so draw order changes
			// the sum only through clamping.
			this.defaultStates[4] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.Additive ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.NoCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.Disabled ) };
			
			// Same culling and depth as slot 1 but without blending.
			this.defaultStates[5] = new RenderState
				{ 	Blend = blendStates.GetState( SeldaVik.Core.Graphics.BlendStatePreset.NoBlending ),
					Rasterizer = rasterizerStates.GetState( SeldaVik.Core.Graphics.RasterizerStatePreset.BackCull ),
					DepthStencil = depthStencilStates.GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadOnly ) };
		}
		
		public RenderState GetState( SeldaVik.Core.Graphics.RenderStatePreset preset )
		{
			return this.defaultStates[(int)preset];
		}
	}
}
