/*
 * Listens for patch events on the project's main graph root patch, which is captured once at
 * construction.
 */
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Listeners;

namespace SeldaVik.Core.Application
{
	public class ProjectPatchEventListener : PatchEventListener
	{
		public ProjectPatchEventListener(Project project) : base(project.MainGraph.RootPatch)
		{

		}
	}
}
