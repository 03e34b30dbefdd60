using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	/// <summary>
	/// Holds a library resource and tells listeners when a reload returns a new instance.
	/// </summary>
	[ComVisible(false)]
	public sealed class ContentItemRef<TResource>
		where TResource : class
	{
		private readonly Guid contentId;
		private readonly ContentLoader contentLoader;
		private TResource currentResource;

		public event EventHandler ResourceChanged;

		public ContentItemRef(ContentLoader contentLoader, Guid contentId)
		{
			this.contentLoader = contentLoader;
			this.contentId = contentId;
			// Throws from the constructor if the initial load fails.
			this.currentResource = contentLoader.Load<TResource>(contentId);
		}

		public TResource Resource
		{
			get
			{
				// Loads on every read; only a change in reference raises ResourceChanged.
				// Superseded resources are not released here; a load of the same resource gives back
				// the reference it added, so this holds one.
				var latest = this.contentLoader.Load<TResource>(this.contentId);
				if (latest != this.currentResource)
				{
					this.currentResource = latest;
					this.ResourceChanged?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					this.contentLoader.ReleaseId(this.contentId);
				}
				return this.currentResource;
			}
		}
	}
}
