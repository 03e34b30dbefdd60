/*
 * Holds per-item export, compression and auto-reload settings. Each setter fires only when the
 * value actually changes. Export type and compression share PropertyChanged, while auto-reload has
 * its own AutoReloadChanged event.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public sealed class ContentItemOptions
	{
		private CompressionMode compressionMode;
		private bool autoReload;
		private ExportType exportType;

		public ExportType ExportType
		{
			get { return this.exportType; }
			set
			{
				if (this.exportType != value)
				{
					this.exportType = value;
					this.PropertyChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler PropertyChanged;

		public event EventHandler AutoReloadChanged;

		public CompressionMode CompressionMode
		{
			get { return this.compressionMode; }
			set
			{
				if (this.compressionMode != value)
				{
					this.compressionMode = value;
					this.PropertyChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool AutoReload
		{
			get { return this.autoReload; }
			set
			{
				if (this.autoReload != value)
				{
					this.autoReload = value;
					this.AutoReloadChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public ContentItemOptions()
		{
			// Goes through the property setter while the other fields are set directly; no handler
			// can be attached yet during construction, so no listener sees these defaults as a
			// change.
			this.ExportType = ExportType.Embedded;
			this.compressionMode = CompressionMode.None;
			this.autoReload = false;
		}
	}
}
