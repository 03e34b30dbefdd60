/*
 * Base for graph nodes that publish a library asset, loaded by id, directly as their output.
 * AssignContainer creates the output, an id parameter tagged with the subclass content type, and
 * an auto-reload flag, and must run before any other call. A new id releases the current output
 * and loads its replacement. With auto-reload on, each Evaluate reloads, publishes the result and
 * releases the previous value. Errors appear as one notification, cleared at the next attempt.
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
	public abstract class AssetItemLoader<TResource> : IRootNodeInstance
		where TResource : class
	{
		public const string AssetId = "Asset Id";

		private readonly ISystemNotification systemNotification;
		private readonly ContentLoader contentLoader;
		private INodeParameter<Guid> asset;
		private INodeParameter<bool> autoReload;
		private IDataSource<TResource> output;

		private INotification error;

		public AssetItemLoader(
			ContentLoader contentLoader,
			ISystemNotification systemNotification)
		{
			this.systemNotification = systemNotification;
			this.contentLoader = contentLoader;
		}

		protected abstract Guid ContentTypeId { get; }

		public void AssignContainer(IRootNodeContainer container)
		{
			this.output = container.CreateDataSource<TResource>(new PropertyMetadata("Output", 0));

			this.asset = container.CreateParameter<Guid>(AssetId, Guid.Empty);
			this.asset.ValueChanged += this.File_ValueChanged;
			this.asset.Metadata.SetOptionalAttribute(new ContentItemAttribute(this.ContentTypeId));

			this.autoReload = container.CreateParameter<bool>("Auto Reload", true);
		}

		private void File_ValueChanged(object sender, EventArgs e)
		{
			if (error != null)
			{
				systemNotification.RemoveNotification(this, error);
				error = null;
			}

			// The output is cleared after the release, so a failed load leaves it null rather than
			// still pointing to a released resource.
			if (output.Value != null)
				contentLoader.Release(output.Value);

			output.Value = null;

			try
			{
				output.Value = contentLoader.Load<TResource>(this.asset.Value);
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
				var previous = output.Value;
				try
				{
					if (error != null)
					{
						systemNotification.RemoveNotification(this, error);
						error = null;
					}

					var content = contentLoader.Load<TResource>(this.asset.Value);
					// If the load throws, the output keeps the previous value and that
					// value is not released below.
					output.Value = content;
				}
				catch (Exception ex)
				{
					// Clearing previous keeps the still-published value from being released after
					// a failed load.
					previous = null;
					error = new Notification(NotificationSeverity.Error, ex.Message);
					systemNotification.AddNotification(this, error);
				}

				if (previous is object)
					contentLoader.Release(previous);
			}
		}

		public void Dispose()
		{
			if (output.Value != null)
				contentLoader.Release(output.Value);
		}
	}
}
