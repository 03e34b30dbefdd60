/*
 * Creates one Direct3D 11 blend state per BlendStatePreset when constructed and returns it by
 * preset index, so drawing code never builds blend states itself. The constructor edits a single
 * render-target description step by step, so each preset inherits whatever the previous steps left
 * set. Dispose hands the whole array to Utilities.SafeDisposeAll, and CombinedRenderStates holds
 * references into these same states.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class BlendStates : IDisposable
	{
		/// <summary>
		/// Slot index is the int value of the preset; the length of 13 must exceed every preset
		/// value stored below, or the constructor throws IndexOutOfRangeException.
		/// </summary>
		private BlendState[] defaultStates;
		
		public BlendStates( Device device )
		{
			if( device == null ) throw new ArgumentNullException("device");

			this.defaultStates = new BlendState[13];
			
			var desc = new BlendStateDescription
			{
				AlphaToCoverageEnable = false,
				IndependentBlendEnable = false,
			};
			
			// With blending off the factors are ignored and source colour and alpha are written as
			// is; they start to matter once IsBlendEnabled turns true further down, where later
			// presets inherit them.
			var rtdesc	= new RenderTargetBlendDescription
			{
				IsBlendEnabled = false,
				
				AlphaBlendOperation = BlendOperation.Add,
				BlendOperation = BlendOperation.Add,
				DestinationAlphaBlend = BlendOption.Zero,
				DestinationBlend = BlendOption.Zero,
				RenderTargetWriteMask = ColorWriteMaskFlags.All,
				SourceAlphaBlend = BlendOption.One,
				SourceBlend = BlendOption.One
			};
			
			desc = desc.ApplyToAllTargets( ref rtdesc );
			
			//zero
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.NoBlending ] = new BlendState( device, desc);
			
			//no blend, no alpha out
			rtdesc.RenderTargetWriteMask = ColorWriteMaskFlags.Red | ColorWriteMaskFlags.Green | ColorWriteMaskFlags.Blue;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.ReplaceColorKeepAlpha ] = new BlendState( device, desc);
			
			// The mask must go back to All here, otherwise every later preset would also keep the
			// target's alpha.
			rtdesc.RenderTargetWriteMask = ColorWriteMaskFlags.All;
			
			//alpha normal
			rtdesc.IsBlendEnabled = true;
			// From here blending is on: colour = src * srcAlpha + dst * (1 - srcAlpha), so src 1.0
			// over dst 0.0 at srcAlpha 0.25 gives 0.25, while alpha keeps One/Zero and outputs the
			// source alpha.
			rtdesc.SourceBlend = BlendOption.SourceAlpha;
			rtdesc.DestinationBlend = BlendOption.InverseSourceAlpha;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.Normal ] = new BlendState( device, desc);
			
			//alpha normal, mo alpha out
			rtdesc.RenderTargetWriteMask = ColorWriteMaskFlags.Red | ColorWriteMaskFlags.Green | ColorWriteMaskFlags.Blue;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.NormalBlendKeepAlpha ] = new BlendState( device, desc);
			
			rtdesc.RenderTargetWriteMask = ColorWriteMaskFlags.All;
			
			//add
			rtdesc.SourceBlend = BlendOption.One;
			// Additive: src + dst, so 0.6 over 0.7 gives 1.3, which a normalized target stores
			// clamped to 1.0.
			rtdesc.DestinationBlend = BlendOption.One;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.Additive ] = new BlendState( device, desc);
			
			rtdesc.SourceBlend = BlendOption.One;
			rtdesc.DestinationBlend = BlendOption.InverseSourceAlpha;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.PremultipliedAlpha ] = new BlendState( device, desc);
			
			rtdesc.SourceBlend = BlendOption.SourceAlpha;
			rtdesc.DestinationBlend = BlendOption.One;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.AdditiveAlpha ] = new BlendState( device, desc);
			
			rtdesc.SourceBlend = BlendOption.DestinationColor;
			// Multiply: src * dstColour + dst * 0, so 0.5 over 0.8 gives 0.4, and alpha is still
			// written as the source alpha.
			rtdesc.DestinationBlend = BlendOption.Zero;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.Multiply ] = new BlendState( device, desc);
			
			rtdesc.SourceAlphaBlend = BlendOption.DestinationAlpha;
			rtdesc.DestinationAlphaBlend = BlendOption.Zero;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.MultiplyColorAndAlpha ] = new BlendState( device, desc);
			
			// Restores the alpha factors to One/Zero without creating a state, so the presets
			// after this write source alpha again.
			rtdesc.SourceAlphaBlend = BlendOption.One;
			rtdesc.DestinationAlphaBlend = BlendOption.Zero;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			
			//dest alpha
			rtdesc.SourceBlend = BlendOption.DestinationAlpha;
			rtdesc.DestinationBlend = BlendOption.InverseDestinationAlpha;
			desc = desc.ApplyToAllTargets( ref rtdesc);
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.TargetAlphaBlend ] = new BlendState( device, desc);
			
			//blend factor
			rtdesc.SourceBlend = BlendOption.BlendFactor;
			// Weights come from the blend factor supplied when the state is bound, not from either
			// colour's alpha.
			rtdesc.DestinationBlend = BlendOption.InverseBlendFactor;
			desc = desc.ApplyToAllTargets( ref rtdesc);
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.ConstantAlphaBlend ] = new BlendState( device, desc);
			
			//no color output
			rtdesc.SourceBlend = BlendOption.Zero;
			rtdesc.DestinationBlend = BlendOption.One;
			// Only alpha is written, and with alpha factors One/Zero it becomes the source alpha.
			rtdesc.RenderTargetWriteMask = ColorWriteMaskFlags.Alpha;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.ReplaceAlpha ] = new BlendState( device, desc);
			
			//no output, to just write depth as draws
			rtdesc.SourceBlend = BlendOption.Zero;
			rtdesc.SourceAlphaBlend = BlendOption.Zero;
			rtdesc.DestinationBlend = BlendOption.One;
			rtdesc.DestinationAlphaBlend = BlendOption.One;
			// A mask of 0 blocks writes to every channel, so these blend factors have no visible
			// effect.
			rtdesc.RenderTargetWriteMask = 0;
			desc = desc.ApplyToAllTargets( ref rtdesc );
			this.defaultStates[ (int)SeldaVik.Core.Graphics.BlendStatePreset.Keep ] = new BlendState( device, desc);
		}
		
		public BlendState GetState( SeldaVik.Core.Graphics.BlendStatePreset preset )
		{
			// A preset value beyond the 13 slots throws IndexOutOfRangeException; the returned
			// state stays owned by this object.
			return this.defaultStates[(int)preset];
		}
		
		public void Dispose()
		{
			Utilities.SafeDisposeAll( this.defaultStates );
		}
	}
}
