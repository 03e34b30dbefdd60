/*
 * Keeps a presentation service in step with the patch graph: when the listener reports a node
 * added or removed whose instance implements IPresentable, that instance is attached to or
 * detached from the service. Nodes of any other kind are ignored. Present simply forwards to the
 * service, and Dispose unhooks both handlers so later graph changes no longer reach the service.
 */
using SeldaVik.API;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Presentation;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using SharpDX;
using SharpDX.Direct2D1;
using System;

namespace SeldaVik.Core.Application
{
	public class ApplicationPresenter : IDisposable
	{
		private readonly ProjectPatchEventListener eventListener;
		private readonly PresentationService presentationService;

		public ApplicationPresenter(PresentationService presentationService, ProjectPatchEventListener eventListener)
		{
			this.presentationService = presentationService;
			this.eventListener = eventListener;
			// Only nodes added after this subscription are attached; nothing here attaches nodes
			// already present in the graph.
			this.eventListener.OnNodeAdded += EventListener_OnNodeAdded;
			this.eventListener.OnNodeRemoved += EventListener_OnNodeRemoved;
		}

		public void Present()
		{
			this.presentationService.Present();
		}

		private void EventListener_OnNodeRemoved(object sender, SourcedEventArgs<INode> e)
		{
			if (e.Data.NodeInstance is IPresentable)
			{
				presentationService.Detach((IPresentable)e.Data.NodeInstance);
			}
		}

		private void EventListener_OnNodeAdded(object sender, SourcedEventArgs<INode> e)
		{
			if (e.Data.NodeInstance is IPresentable)
			{
				presentationService.Attach((IPresentable)e.Data.NodeInstance);
			}
		}

		/// <summary>
		/// Only unsubscribes; objects already attached to the presentation service stay attached.
		/// </summary>
		public void Dispose()
		{
			eventListener.OnNodeAdded -= EventListener_OnNodeAdded;
			eventListener.OnNodeRemoved -= EventListener_OnNodeRemoved;
		}
	}
}
