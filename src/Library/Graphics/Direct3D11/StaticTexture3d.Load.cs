using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.IO;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	public partial class StaticTexture3d
	{
		/// <summary>
		/// Releases the current volume and loads the file again; a failed load leaves no output
		/// and is written to the context's log.
		/// </summary>
		private void File_ValueChanged(object sender, EventArgs e)
		{
			if (this.current.Value != null)
			{
				this.current.Value.Dispose();
				this.current.Value = null;
			}

			try
			{
				UPath path;
				var fileSystem = this.fileSystemProvider.ProjectOrRootFileSystem(this.file.Value, out path);
				byte[] data = fileSystem.ReadAllBytes(path);
				var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
				try
				{
					this.current.Value = this.graphicsDevice.ResourceFactory.LoadTexture3dFromMemory(handle.AddrOfPinnedObject(), data.Length);
				}
				finally
				{
					handle.Free();
				}
			}
			catch (Exception ex)
			{
				this.flareContext.LogConsole.Log(Core.NotificationSeverity.Error, ex.Message);
			}
		}
	}
}
