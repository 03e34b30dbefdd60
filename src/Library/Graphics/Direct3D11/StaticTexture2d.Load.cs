/*
 * Reloads the texture whenever the file value changes. It clears any earlier error notification
 * and texture, reads the file into a byte array, and pins that array while the device decodes it.
 * It then stores the file's last-modified time, and any exception becomes an error notification.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Logging;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	public partial class StaticTexture2d
	{
		/// <summary>
		/// Releases the current texture and loads the file again; a failed load leaves no output
		/// and posts an error notification instead.
		/// </summary>
		private void File_ValueChanged(object sender, EventArgs e)
		{
			if (error != null)
			{
				systemNotification.RemoveNotification(this, error);
				error = null;
			}

			if (current.Value != null)
			{
				current.Value.Dispose();
				current.Value = null;
			}

			try
			{
				UPath path;
				var fileSystem = fileSystemProvider.ProjectOrRootFileSystem(file.Value, out path);
				byte[] data = fileSystem.ReadAllBytes(path);
				var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
				try
				{
					current.Value = graphicsDevice.ResourceFactory.LoadTexture2dFromMemory(handle.AddrOfPinnedObject(), data.Length, true);
				}
				finally
				{
					handle.Free();
				}
				// Reached only after a successful load, so a failed load leaves fileDate as it
				// was.
				fileSystem.TryGetLastModified(path, out fileDate);
			}
			catch (Exception ex)
			{
				error = new Notification(NotificationSeverity.Error, ex.Message);
				systemNotification.AddNotification(this, error);
			}
		}
	}
}
