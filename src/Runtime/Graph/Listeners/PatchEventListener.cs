/*
 * Gathers node and link add/remove notifications from a root patch and its nested patches into
 * four events. The listener itself is the sender, and the command source travels in the
 * SourcedEventArgs. Nested patches that are added later are registered when they appear and
 * unregistered when they are removed. Dispose unregisters from every patch still tracked.
 */
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph.Listeners
{
	[ComVisible(false)]
	public class PatchEventListener : IPatchListener, IDisposable
	{
		public event EventHandler<SourcedEventArgs<INode>> OnNodeAdded;
		public event EventHandler<SourcedEventArgs<INode>> OnNodeRemoved;
		public event EventHandler<SourcedEventArgs<ILink>> OnLinkAdded;
		public event EventHandler<SourcedEventArgs<ILink>> OnLinkRemoved;

		/// <summary>
		/// Every patch this listener is registered with, kept so that Dispose can unregister from
		/// each of them.
		/// </summary>
		private List<IPatch> attachedPatches = new List<IPatch>();

		public PatchEventListener(IPatch rootPatch)
		{
			attachedPatches.Add(rootPatch);
			// Patches already nested inside rootPatch at this point are not registered; only
			// patches later reported through NodeAdded are.
			rootPatch.RegisterListener(this);
		}

		public void LinkAdded(object commandSource, ILink link)
		{
			if(OnLinkAdded != null)
				OnLinkAdded(this, new SourcedEventArgs<ILink>(commandSource, link));
		}

		public void LinkRemoved(object commandSource, ILink link)
		{
			if(OnLinkRemoved != null)
				OnLinkRemoved(this, new SourcedEventArgs<ILink>(commandSource, link));
		}

		public void NodeAdded(object commandSource, INode node)
		{
			// The nested patch is registered before handlers run, so a handler's own edits inside
			// the new patch are already reported.
			if(node.IsPatch())
			{
				var p = node.AsPatch().Patch;
				attachedPatches.Add(p);
				p.RegisterListener(this);
			}

			if(OnNodeAdded != null)
				OnNodeAdded(this, new SourcedEventArgs<INode>(commandSource, node));
		}

		public void NodeRemoved(object commandSource, INode node)
		{
			if(node.IsPatch())
			{
				var p = node.AsPatch().Patch;
				// Only the removed patch itself is unregistered; patches nested deeper inside it
				// stay registered and tracked until Dispose.
				p.UnregisterListener(this);
				attachedPatches.Remove(p);
			}

			if(OnNodeRemoved != null)
				OnNodeRemoved(this, new SourcedEventArgs<INode>(commandSource, node));
		}

		public void Dispose()
		{
			foreach(var p in attachedPatches)
			{
				p.UnregisterListener(this);
			}
			attachedPatches.Clear();
		}
	}
}
