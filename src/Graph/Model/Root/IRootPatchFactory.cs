/*
 * Factory that produces RootPatch instances through Create.
 */
using SeldaVik.Graph.Model.Root;
using System.Resources;

namespace SeldaVik.Graph.Model.Root {
	public interface IRootPatchFactory {
		RootPatch Create( );
	}
}
