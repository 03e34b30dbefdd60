/*
 * Lookup and traversal helpers for a patch and its nested patches. The recursive variants descend
 * through IsPatch and AsPatch, depth-first in Nodes order. The link helpers filter the patch's
 * Links by node or by pin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
	/// <summary>
	/// Provides extension methods to IPatch objects.
	/// </summary>
	[ComVisible(false)]
	public static class PatchExtensionMethods
	{
		public static INode FindNode(this IPatch patch, Guid uid)
		{
            // Searches direct children only and never enters nested patches.
            for(int i = 0; i < patch.Nodes.Count; i++)
            {
				var node = patch.Nodes[i];
                if(node.Id == uid)
                {
                    return node;
                }
            }
            return null;
		}

		/// <summary>
		/// Searches for the specified <see cref="Guid"/> while recursively searching through any contained patches.
		/// </summary>
        public static INode FindNodeRecursive(this IPatch patch, Guid uid)
        {
            INode result = null;

            // Depth-first: a node's nested patch is searched before that node's later siblings,
            // and the first match in this order wins.
            for (int i = 0; i < patch.Nodes.Count; i++)
            {
				var node = patch.Nodes[i];
                if (node.Id == uid)
                {
                    result = node;
                    break;
                }

                if(node.IsPatch())
                {
                    result = node.AsPatch().Patch.FindNodeRecursive(uid);
                    if(result != null)
                    {
                        return result;
                    }
                }
            }

            return result;
        }

		public static void ApplyRecursive(this IPatch patch, Action<INode> nodeAction)
		{
            // Pre-order: the action runs on a patch node before any node inside that patch.
            for (int i = 0; i < patch.Nodes.Count; i++)
            {
                var node = patch.Nodes[i];
                nodeAction(node);

                if (node.IsPatch())
                {
					node.AsPatch().Patch.ApplyRecursive(nodeAction);
                }
            }
        }

		/// <summary>
		/// Searches for the specified <see cref="Guid"/> while recursively searching through any contained patches.
		/// </summary>
		public static INode FindPatchRecursive(this IPatch patch, Guid uid)
		{
			INode result = null;

			for (int i = 0; i < patch.Nodes.Count; i++)
			{
                var node = patch.Nodes[i];
				// Only patch nodes match. A non-patch node carrying this id is skipped, and the
				// search goes on.
				if (node.Id == uid && node.IsPatch())
				{
					result = node;
					break;
				}

				if (node.IsPatch())
				{
					result = node.AsPatch().Patch.FindPatchRecursive(uid);
					if (result != null)
					{
						return result;
					}
				}
			}

			return result;
		}

		public static IEnumerable<ILink> FindLinks(this IPatch patch, INode node)
		{
            // Lazy: the filter runs on enumeration, against whatever Links holds at that time.
            return patch.Links.Where(l => l.Sink.ParentNode == node || l.Source.ParentNode == node);
		}

		public static IEnumerable<ILink> FindAllLinks(this IPatch patch, IPin pin)
		{
            // ToList takes a snapshot, so the result does not change if Links is modified
            // afterwards.
            return patch.Links.Where(l => l.Contains(pin)).ToList();
		}

		public static ILink FindLink(this IPatch patch, IPin p1, IPin p2)
		{
			// The order of the pins does not matter: a link matches with either pin as its sink.
			for (int i = 0; i < patch.Links.Count; i++)
            {
                var l = patch.Links[i];
                if (l.Sink == p1 && l.Source == p2)
                {
                    return l;
                }
                if (l.Sink == p2 && l.Source == p1)
                {
                    return l;
                }
            }

            return null;
        }
	}
}
