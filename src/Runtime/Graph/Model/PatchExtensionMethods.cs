using System;
using System.Runtime.InteropServices;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Model.Graph;

namespace SeldaVik.Runtime.Graph.Model
{
	/// <summary>
	/// Patch extension methods
	/// </summary>
	[ComVisible(false)]
	public static class PatchExtensionMethods
	{
		/// <summary>
		/// The first node of a given type from this patch.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static T FindFirstOfType<T>(this IPatch patch)
		{
			// Returns the first node instance assignable to T, in node order; default(T), for
			// example null, when none matches.
			for(int i=0; i < patch.Nodes.Count; i++)
			{
				INode node = patch.Nodes[i];
				if(typeof(T).IsCastable(node.NodeInstance.GetType()))
					return (T)node.NodeInstance;
			}
			return default(T);
		}

		/// <summary>
		/// Traverse all the nodes in this patch (and child patch)
		/// </summary>
		/// <param name="nodeAction"></param>
		public static void Traverse(this IPatch patch, Action<INode> nodeAction)
		{
			// Depth-first: each node is visited before the contents of its sub-patch. Every node
			// must be a Node, otherwise the cast throws.
			for (int i = 0; i < patch.Nodes.Count; i++)
			{
				var node = patch.Nodes[i];
				nodeAction(node);
				Node n = (Node)node;
				if (n.IsPatch)
					Traverse(n.AsPatch.Patch, nodeAction);
			}
		}

		public static void TraversePatches<TContext>(this IPatch patch, TContext initialContext, Action<IPatch, TContext> patchAction)
		{
			// The patch itself is visited first, then each child patch recursively; the same
			// context is passed down unchanged.
			patchAction(patch, initialContext);

			for (int i = 0; i < patch.Nodes.Count; i++)
			{
				Node n = (Node)patch.Nodes[i];
				if (n.IsPatch)
					TraversePatches(n.AsPatch.Patch, initialContext, patchAction);
			}
		}

		public static void Traverse<TContext>(this IPatch patch, TContext initialContext, Action<INode, TContext> nodeAction)
		{
			for (int i = 0; i < patch.Nodes.Count; i++)
			{
				var node = patch.Nodes[i];
				nodeAction(node, initialContext);
				Node n = (Node)node;
				if (n.IsPatch)
					Traverse(n.AsPatch.Patch, initialContext, nodeAction);
			}
		}
        
		/// <summary>
		/// The action still runs on a patch node whose children are skipped; the predicate only
		/// decides whether to recurse into it.
		/// </summary>
		public static void Traverse<TContext>(this IPatch patch, TContext initialContext, Action<INode, TContext> nodeAction, Predicate<INode> traverseChildren)
		{
			for (int i = 0; i < patch.Nodes.Count; i++)
			{
				var node = patch.Nodes[i];
				nodeAction(node, initialContext);
				Node n = (Node)node;
				if (n.IsPatch && traverseChildren(n))
					Traverse(n.AsPatch.Patch, initialContext, nodeAction, traverseChildren);
			}
		}

		/// <summary>
		/// Traverse all the nodes in this patch (and child patch) and returns whether the node is contained in this patch or not.
		/// </summary>
		/// <param name="patch"></param>
		/// <param name="nodeId"></param>
		/// <returns></returns>
		public static bool HasChild(this IPatch patch, Guid nodeId)
		{
			// Matches the patch's own id as well as any node id at any depth.
			if (patch.Id == nodeId)
				return true;

			bool found = false;

			for (int i = 0; i < patch.Nodes.Count; i++)
			{
				var node = patch.Nodes[i];

				if (node.Id == nodeId)
					found = true;

				if (found)
					return true;

				Node n = (Node)node;
				if (n.IsPatch)
				{
					found = HasChild(n.AsPatch.Patch, nodeId);
					if (found)
						return true;
				}
			}
			return found;
		}
	}
}
