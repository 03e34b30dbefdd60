/*
 * Creates each Direct3D 11 depth-stencil state once, stores it at the int value of its
 * DepthStencilStatePreset and returns it from GetState. The constructor reuses one description and
 * changes only a few fields per preset, so what a preset gets depends on every assignment before
 * it; only the last preset starts from a fresh description. Presets with stencil take the
 * reference value supplied when the state is bound.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DepthStencilStates : IDisposable
	{
		private DepthStencilState[] defaultStates;
		
		public DepthStencilStates(Device device)
		{
			if( device == null ) throw new ArgumentNullException("device");

			this.defaultStates = new DepthStencilState[12];
			
			var depthStencilDesc = new DepthStencilStateDescription
			{
				IsDepthEnabled = false,
				IsStencilEnabled = false,
				DepthWriteMask = DepthWriteMask.Zero,
				DepthComparison = Comparison.Always,
			};
			
			//zero
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.Disabled ] = new DepthStencilState( device, depthStencilDesc );
			
			//default
			depthStencilDesc.IsDepthEnabled = true;
			depthStencilDesc.DepthWriteMask = DepthWriteMask.All;
			// LessEqual lets a fragment at exactly the stored depth pass, so drawing the same
			// geometry again is not rejected.
			depthStencilDesc.DepthComparison = Comparison.LessEqual;
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadWrite ] = new DepthStencilState( device, depthStencilDesc );
			
			//read only
			depthStencilDesc.DepthWriteMask = DepthWriteMask.Zero;
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadOnly ] = new DepthStencilState( device, depthStencilDesc );
			
			//reverse depths
			depthStencilDesc.DepthWriteMask = DepthWriteMask.All;
			// Passes when the new depth is at least the stored one, e.g. 0.7 against a stored 0.4.
			depthStencilDesc.DepthComparison = Comparison.GreaterEqual;
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.GreaterEqualReadWrite ] = new DepthStencilState( device, depthStencilDesc);
			
			//reverse read only
			depthStencilDesc.DepthWriteMask = DepthWriteMask.Zero;
			this.defaultStates[(int)SeldaVik.Core.Graphics.DepthStencilStatePreset.GreaterEqualReadOnly] = new DepthStencilState( device, depthStencilDesc);
			
			// Depth must match the stored value exactly and nothing is written, so only geometry
			// that already laid down that depth passes.
			depthStencilDesc.DepthComparison = Comparison.Equal;
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.EqualReadOnly ] = new DepthStencilState( device, depthStencilDesc );
			
			depthStencilDesc.DepthWriteMask = DepthWriteMask.All;
			depthStencilDesc.DepthComparison = Comparison.Always;
			
			// Depth test on with Always: every fragment passes and overwrites the stored depth.
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.WriteOnly ] = new DepthStencilState( device, depthStencilDesc );
			
			depthStencilDesc.IsStencilEnabled = true;
			depthStencilDesc.StencilReadMask = 0xff;
			depthStencilDesc.StencilWriteMask = 0xff;
			
			//outline write
			depthStencilDesc.BackFace.Comparison = Comparison.Always;
			depthStencilDesc.BackFace.DepthFailOperation = StencilOperation.Keep;
			depthStencilDesc.BackFace.FailOperation = StencilOperation.Keep;
			// Replace stores the reference value where both tests pass; with Comparison Always
			// only a depth failure keeps the old stencil.
			depthStencilDesc.BackFace.PassOperation = StencilOperation.Replace;
			// FrontFace gets a copy of the BackFace struct, so both facings match here, but later
			// BackFace edits do not reach FrontFace.
			depthStencilDesc.FrontFace = depthStencilDesc.BackFace;
			depthStencilDesc.DepthWriteMask = DepthWriteMask.All;
			depthStencilDesc.DepthComparison = Comparison.LessEqual;
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.LessEqualReadWriteStencilReplace ] = new DepthStencilState( device, depthStencilDesc );

			//outline write
			depthStencilDesc.BackFace.Comparison = Comparison.Always;
			depthStencilDesc.BackFace.DepthFailOperation = StencilOperation.Keep;
			depthStencilDesc.BackFace.FailOperation = StencilOperation.Keep;
			depthStencilDesc.BackFace.PassOperation = StencilOperation.Replace;
			depthStencilDesc.FrontFace = depthStencilDesc.BackFace;
			depthStencilDesc.DepthWriteMask = DepthWriteMask.All;
			// Only the depth comparison differs from the previous preset.
			depthStencilDesc.DepthComparison = Comparison.GreaterEqual;
			this.defaultStates[  (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.GreaterEqualReadWriteStencilReplace ] = new DepthStencilState( device, depthStencilDesc );
			
			depthStencilDesc.DepthWriteMask = DepthWriteMask.Zero;
			depthStencilDesc.DepthComparison = Comparison.Always;
			depthStencilDesc.IsDepthEnabled = false;
			// A stencil write mask of 0 means no stencil bits change whatever the pass operations
			// are, so the next two presets only test.
			depthStencilDesc.StencilWriteMask = 0;
			
			//draw over
			depthStencilDesc.BackFace.PassOperation = StencilOperation.Keep;
			// The test compares (ref & 0xff) with (stored & 0xff): with ref 1 a stored 1 is
			// rejected and a stored 0 is drawn.
			depthStencilDesc.FrontFace.Comparison = Comparison.NotEqual;
			depthStencilDesc.BackFace.Comparison = Comparison.NotEqual;
			
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.NoDepthStencilNotEqual ] = new DepthStencilState( device, depthStencilDesc );
			
			//only draw over
			depthStencilDesc.FrontFace.Comparison = Comparison.Equal;
			depthStencilDesc.BackFace.Comparison = Comparison.Equal;
			
			// Keeps only pixels whose stencil equals the reference, e.g. pixels a replace preset
			// set to ref 1.
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.NoDepthStencilEqual ] = new DepthStencilState( device, depthStencilDesc );
			
			//prepare for multipass writes
			depthStencilDesc = new DepthStencilStateDescription
			{
				IsDepthEnabled = false,
				IsStencilEnabled = true,
				DepthWriteMask = DepthWriteMask.Zero,
				DepthComparison = Comparison.Always,
				StencilReadMask = 0xff,
				StencilWriteMask = 0xff,
				BackFace = new DepthStencilOperationDescription {
					Comparison = Comparison.Equal,
					DepthFailOperation = StencilOperation.Keep,
					FailOperation = StencilOperation.Keep,
					PassOperation = StencilOperation.Increment,
				},
				FrontFace = new DepthStencilOperationDescription {
					Comparison = Comparison.Equal,
					DepthFailOperation = StencilOperation.Keep,
					FailOperation = StencilOperation.Keep,
					PassOperation = StencilOperation.Increment,
				},
			};
			// Equal plus Increment draws each pixel at most once per reference: with ref 0 a
			// stored 0 passes and becomes 1, so a later overlapping fragment sees 1 and is
			// rejected.
			this.defaultStates[ (int)SeldaVik.Core.Graphics.DepthStencilStatePreset.StencilWriteOnce ] = new DepthStencilState( device, depthStencilDesc );
		}
		
		public DepthStencilState GetState( SeldaVik.Core.Graphics.DepthStencilStatePreset preset )
		{
			return this.defaultStates[(int)preset];
		}
		
		public void Dispose()
		{
			Utilities.SafeDisposeAll( this.defaultStates );
		}
	}
}
