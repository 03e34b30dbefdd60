/*
 * Root graph node that publishes a 2D texture loaded from a file through its Output data source.
 * AssignContainer creates the output, a File parameter, a Reload bang and an Auto Reload switch.
 * Changing the file and triggering reload both run the same File_ValueChanged handler, and
 * Evaluate can also run it when auto reload is on. AssignContainer must run before Evaluate or
 * Dispose, since both read fields it sets.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX.DXGI;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ComVisible(false)]
	[Graph.Interface.RootPatchNode(SystemName = "flt.library.assimp.statictexture2d", Name = "StaticTexture2d", Category = "Direct3D11", SubCategory = "", Author = "jdoe", Help = "")]
	public partial class StaticTexture2d : IRootNodeInstance, IDisposable
	{
		private readonly ISystemNotification systemNotification;
		private readonly FileSystemProvider fileSystemProvider;
		private Direct3D11GraphicsDevice graphicsDevice;
		private INodeParameter<string> file;
		private INodeParameter<bool> reload;
		private INodeParameter<bool> autoReload;
		/// <summary>
		/// Holds the texture currently on the node's output, and Dispose releases whatever it
		/// holds.
		/// </summary>
		private IDataSource<Texture2dReadView> current;
		private DateTime fileDate;
        private INotification error;

		public StaticTexture2d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider, ISystemNotification systemNotification)

        {

            this.graphicsDevice = graphicsDevice;

            this.fileSystemProvider = fileSystemProvider;

            this.systemNotification = systemNotification;

        }

		
		public void AssignContainer(IRootNodeContainer container)
		{
            current = container.CreateDataSource<Texture2dReadView>(new PropertyMetadata("Output", 0));

            file = container.CreateParameter<string>("File", "").SetStringType(StringType.File);

            file.ValueChanged += File_ValueChanged;

            reload = container.CreateParameter<bool>("Reload", false).SetBoolBehaviour(BoolBehaviour.Bang);

            // Reload uses the same handler as File, so a bang repeats the work done when the path
            // changes.
            reload.ValueChanged += File_ValueChanged;

            autoReload = container.CreateParameter<bool>("Auto Reload", false);

        }

 

        public void Evaluate()

        {

            UPath path;

            DateTime lastModified;

            // Three conditions must all hold: auto reload is on, a texture is already loaded, and
            // the project or root file system finds the file and gives its modification time. When
            // no texture is loaded yet, the node waits for File or Reload.
            if (autoReload.Value && current.Value != null && fileSystemProvider.ProjectOrRootFileSystem(file.Value, out path).TryGetLastModified(path, out lastModified))

            {

                File_ValueChanged(this, EventArgs.Empty);

            }

        }
		
		public void Dispose()

        {

            // Only the output's current value is released. A null output, from no load or a failed
            // one, is skipped.
            if (current.Value != null)

            {

                current.Value.Dispose();

            }

        }
	}
}
