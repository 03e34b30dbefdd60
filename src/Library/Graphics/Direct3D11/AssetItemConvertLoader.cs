/*
 * Base for graph nodes that load a library asset by id and publish a converted form of it.
 * AssignContainer must run first: it creates the output, an id parameter tagged with the subclass
 * content type, and an auto-reload flag, then calls the subclass hook. A new id releases the held
 * resource and then loads and converts the new one. With auto-reload on, each Evaluate loads again
 * but converts only when a different object comes back.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	public abstract class AssetItemConvertLoader<TResource, TOutput> : IRootNodeInstance
		where TResource : class
		where TOutput : class
	{
		public const string AssetId = "Asset Id";

		private readonly ISystemNotification systemNotification;
		protected readonly ContentLoader contentLoader;
		private INodeParameter<Guid> asset;
		private INodeParameter<bool> autoReload;
		private IDataSource<TOutput> output;
		private TResource resource;

		private INotification error;

		public AssetItemConvertLoader(
			ContentLoader contentLoader,
			ISystemNotification systemNotification)
		{
			this.systemNotification = systemNotification;
			this.contentLoader = contentLoader;
		}

		protected abstract TOutput ConvertOutput(TResource resource);

		protected abstract Guid ContentTypeId { get; }

		protected virtual void OnContainerAttached(IRootNodeContainer container) 
		{
		}

		protected virtual void OnEvaluate()
		{
		}

		public void AssignContainer(IRootNodeContainer container)
		{
			this.output = container.CreateDataSource<TOutput>(new PropertyMetadata("Output", 0));

			this.asset = container.CreateParameter<Guid>(AssetId, Guid.Empty);
			this.asset.ValueChanged += this.File_ValueChanged;
			this.asset.Metadata.SetOptionalAttribute(new ContentItemAttribute(this.ContentTypeId));

			this.autoReload = container.CreateParameter<bool>("Auto Reload", true);

			this.OnContainerAttached(container);
		}

		private void File_ValueChanged(object sender, EventArgs e)
		{
			if (error != null)
			{
				systemNotification.RemoveNotification(this, error);
				error = null;
			}

			// The raw resource, not the converted output, is released, and only while an output
			// exists.
			if (output.Value != null)
				contentLoader.Release(resource);

			output.Value = null;

			try
			{
				resource = contentLoader.Load<TResource>(this.asset.Value);
				output.Value = ConvertOutput(resource);
			}
			catch (Exception ex)
			{
				error = new Notification(NotificationSeverity.Error, ex.Message);
				systemNotification.AddNotification(this, error);
			}
		}

		public void Evaluate()
		{
			if (autoReload.Value)
			{
				// Kept so the old reference can be released once the new load succeeds, whether or
				// not the conversion succeeded.
				var previous = resource;
				var loaded = false;
				try
				{
					if (error != null)
					{
						systemNotification.RemoveNotification(this, error);
						error = null;
					}

					resource = contentLoader.Load<TResource>(this.asset.Value);
					loaded = true;
					// Load runs on every auto-reload Evaluate and takes a reference each time; the
					// output is rebuilt only when the returned object differs from the previous
					// one.
					if (previous != resource)
					{
						output.Value = ConvertOutput(resource);
					}
				}
				catch (Exception ex)
				{
					error = new Notification(NotificationSeverity.Error, ex.Message);
					systemNotification.AddNotification(this, error);
				}

				// After a successful load the previous reference is released, balancing the one
				// just taken. When Load throws, resource still points to previous, so it stays
				// held.
				if (loaded && previous is object)
					contentLoader.Release(previous);
			}

			this.OnEvaluate();
		}

		public void Dispose()
		{
			// As in File_ValueChanged, the raw resource is released only when an output exists.
			if (output.Value != null)
				contentLoader.Release(resource);
		}
	}

}
