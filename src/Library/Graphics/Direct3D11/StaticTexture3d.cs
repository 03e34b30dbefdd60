/*
 * Root graph node that publishes a 3D texture loaded from a file through its Output data source.
 * AssignContainer creates the output, a File parameter and a Reload bang, and both parameters run
 * File_ValueChanged. Evaluate does nothing, so loading happens only through those parameter events
 * and never from polling. AssignContainer must run before Dispose, since Dispose reads the output
 * it creates.
 */
using System.Collections.Concurrent;

using System.IO;




using System.Runtime.InteropServices;

using SharpDX;

using SharpDX.Direct3D11;

using SharpDX.DXGI;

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

using Zio;



namespace SeldaVik.Library.Graphics.Direct3D11

{
	[ComVisible(false)]

	[Graph.Interface.RootPatchNode(SystemName = "flt.library.assimp.statictexture3d", Name = "StaticTexture3d", Category = "Direct3D11", SubCategory = "", Author = "jdoe", Help = "")]

	public partial class StaticTexture3d : IRootNodeInstance, System.IDisposable

	{

        private IFlareContext flareContext;

		

        private readonly FileSystemProvider fileSystemProvider;

		
        private Direct3D11GraphicsDevice graphicsDevice;

        private INodeParameter<string> file;

        private INodeParameter<bool> reload;

        private IDataSource<Texture3dReadView> current;


        /// <summary>
        /// The graphics device, file system provider and context are stored for later use, and the
        /// constructor does no work beyond that.
        /// </summary>
        public StaticTexture3d (Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider, IFlareContext flareContext)

        {

            this.graphicsDevice = graphicsDevice;

            this.fileSystemProvider = fileSystemProvider;

            this.flareContext = flareContext;

        }

 

        public void AssignContainer (IRootNodeContainer container)

        {

            this.current = container.CreateDataSource<Texture3dReadView>(new PropertyMetadata("Output", 0));

            this.file = container.CreateParameter<string>("File", "").SetStringType(StringType.File);

            this.file.ValueChanged += this.File_ValueChanged;

            this.reload = container.CreateParameter<bool>("Reload", false).SetBoolBehaviour(BoolBehaviour.Bang);

            // Reload shares the handler with File, so a bang reloads the current path.
            this.reload.ValueChanged += this.File_ValueChanged;

        }

        /// <summary>
        /// Left empty on purpose in effect: no per-frame check of the file, unlike the 2D node's
        /// auto reload.
        /// </summary>
        public void Evaluate()

        {

        }

        public void Dispose()

        {

            // The texture on the output is released when the node goes away, and an empty output
            // is skipped.
            if (this.current.Value != null)

            {

                this.current.Value.Dispose();

            }

        }

	}

}
