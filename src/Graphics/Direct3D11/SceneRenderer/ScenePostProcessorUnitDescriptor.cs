/*
 * Per-unit metadata read by the post-processor context. Kind picks the unit's slot under smart
 * ordering, and CustomOutputFormat, when set, replaces the input's format for the unit's output
 * target.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	/// <summary>
	/// Describes post processor type and its dependencies
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ScenePostProcessorUnitDescriptor {
		public bool ContextOnlyOperation;
		public bool ProcessInPlace;
		public System.Nullable<SharpDX.DXGI.Format> CustomOutputFormat;
		public ScenePostProcessorKind Kind;
		public IReadOnlyList<ScenePostProcessorSharedResourceKind> RequiredSharedResources;
	}
}
