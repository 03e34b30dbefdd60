/*
 * Builds the chain of patches above a node, ordered from the outermost patch down to the node's
 * own parent patch.
 */
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Core.Application
{
	public static class PatchHierarchyHelper
	{
		public static HierarchyItem[] BuildHierarchy(this Project project, INode node)
		{
			var res = new List<HierarchyItem>();

			var currentPatch = node.ParentPatch;

			while (currentPatch != null)
			{
				// An ancestor found under the root patch is named by its title; any other ancestor
				// is labelled "Root".
				var patchNode = project.MainGraph.RootPatch.FindPatchRecursive(currentPatch.Id);

				if (patchNode != null)
				{
					res.Add(new HierarchyItem()
					{
						NameGetter = () => patchNode.Title,
						UniqueId = currentPatch.Id
					});
				}
				else
				{
					res.Add(new HierarchyItem()
					{
						NameGetter = () => "Root",
						UniqueId = currentPatch.Id
					});
				}
				currentPatch = currentPatch.ParentPatch;
			}

			// Example: a node in patch B inside A inside the root is walked as B, A, root and
			// returned as root, A, B.
			res.Reverse();

			return res.ToArray();
		}
	}
}
