/*
 * Defines three graph nodes that load mesh files through FlareMeshReader onto the Direct3D 11
 * device. They publish the meshes, their Int3 tags and the load time in milliseconds.
 * FlmMeshesNode reads its path from an input pin and reloads when that pin changes or when Reload
 * fires. FlmStaticMeshesNode reads its path from a file parameter and reloads only on parameter
 * events. FlmStaticMeshesSequenceNode loads every file in a folder and picks one on each
 * evaluation from the Index pin. Each node collects its GPU resources in toDispose and releases
 * them before the next load and on Dispose.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SeldaVik.Core.Collections;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.API;
using SeldaVik.Runtime;
using System.Runtime.InteropServices;
using Zio;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.AssimpImporter
{
	[RootPatchNode(SystemName = "flt.library.graphics.direct3d11.flmfile", Name="FileGeometry",
		 Category = "Direct3D11", SubCategory = "Seldavik", Author = "daldetro", Help = "")]
    [ComVisible(false)]
    public class FlmMeshesNode : IRootNodeInstance, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;
       

        private IDataSink<string> file;
        private INodeParameter<bool> reload;

        private IDataSource<Spread<Geometry>> outputs;
        private IDataSource<Spread<Int3>> outputTag;
        private IDataSource<float> loadTime;

        /// <summary>
        /// Last path seen by Evaluate; starting empty means any non-empty first path triggers a
        /// load.
        /// </summary>
        private string current = "";
        /// <summary>
        /// Receives every disposable FlareMeshReader.Load creates, so one call releases a whole
        /// load.
        /// </summary>
        private Spread<IDisposable> toDispose = new Spread<IDisposable>();

        public FlmMeshesNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public void AssignContainer(global::SeldaVik.Graph.Interface.IRootNodeContainer container)
        {
            this.outputs = container.CreateDataSource<Spread<Geometry>>("Output");
            this.outputTag = container.CreateDataSource<Spread<Int3>>("Output Tag");
            this.loadTime = container.CreateDataSource<float>("Load Time");

            this.file = container.CreateDataSink<string>("File");

            // Bang parameter: each fire reloads the current file even when the path is unchanged.
            this.reload = container.CreateParameter<bool>("Reload").SetBoolBehaviour(BoolBehaviour.Bang);
            this.reload.ValueChanged += File_ValueChanged;

            // Empty spreads are published up front, so downstream reads see zero slices before any
            // load.
            outputs.Value = new Spread<Geometry>();
            outputTag.Value = new Spread<Int3>();
        }

        /// <summary>
        /// Releases the previous load first, then empties both output spreads in place, so the same
        /// spread objects stay published. If the path does not lead to an existing file, the
        /// outputs stay empty and Load Time keeps its last value.
        /// </summary>
        void File_ValueChanged(object sender, EventArgs args)
        {
            toDispose.SafeDisposeAll();

            outputs.Value.SliceCount = 0;
            outputTag.Value.SliceCount = 0;

            // Resolves the path against the project or root file system; filePath is the path
            // within the returned file system.
            var fileSystem = fileSystemProvider.ProjectOrRootFileSystem(file.Value, out var filePath);
            if (fileSystem.FileExists(filePath))
            {
				var sw = Stopwatch.StartNew();
				byte[] data;

				try
                {
                    data = fileSystem.ReadAllBytes(filePath);
                    FlareMeshReader.Load(graphicsDevice, data, outputs.Value, outputTag.Value, toDispose);
                }
                catch (Exception e)
                {
                    // A read or parse failure is only printed; no exception leaves the handler.
                    Console.WriteLine(e.Message);
                }

				sw.Stop();
				// Covers reading and parsing together, and is written even when loading failed.
				loadTime.Value = (float)sw.Elapsed.TotalMilliseconds;
			}
        }

        public void Evaluate()
        {
            // Only a change of the path string triggers a load; reloading the same path is left to
            // Reload.
            if (this.current != file.Value)
            {
                this.current = file.Value;
                File_ValueChanged(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            toDispose.SafeDisposeAll();
        }
    }




    

    




	[RootPatchNode(SystemName = "flt.library.graphics.direct3d11.staticflmload", Name="StaticGeometry",
		Category = "Direct3D11", SubCategory = "Seldavik", Author = "daldetro", Help = "")]
    [ComVisible(false)]
    public class FlmStaticMeshesNode : IRootNodeInstance, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;

        private INodeParameter<string> file;
        private INodeParameter<bool> reload;

        private IDataSource<Spread<Geometry>> outputs;
        private IDataSource<Spread<Int3>> outputTag;
        private IDataSource<float> loadTime;

        private Spread<IDisposable> toDispose = new Spread<IDisposable>();

        public FlmStaticMeshesNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public void AssignContainer(global::SeldaVik.Graph.Interface.IRootNodeContainer container)
        {
            this.outputs = container.CreateDataSource<Spread<Geometry>>("Output");
			this.outputTag = container.CreateDataSource<Spread<Int3>>("Output Tag");
			this.loadTime = container.CreateDataSource<float>("Load Time");

			// File-typed string parameter with an empty default; it shares one handler with the
			// Reload bang.
			this.file = container.CreateParameter<string>("File", "").SetStringType(StringType.File);
            this.file.ValueChanged += File_ValueChanged;

            this.reload = container.CreateParameter<bool>("Reload").SetBoolBehaviour(BoolBehaviour.Bang);
            this.reload.ValueChanged += File_ValueChanged;

            outputs.Value = new Spread<Geometry>();
            outputTag.Value = new Spread<Int3>();
        }

        void File_ValueChanged(object sender, EventArgs e)
        {
            toDispose.SafeDisposeAll();

            outputs.Value.SliceCount = 0;
            outputTag.Value.SliceCount = 0;

            var fileSystem = fileSystemProvider.ProjectOrRootFileSystem(file.Value, out var filePath);
            if (fileSystem.FileExists(filePath))
            {
				var sw = Stopwatch.StartNew();
				byte[] data;

				try
                {
                    data = fileSystem.ReadAllBytes(filePath);
                    FlareMeshReader.Load(graphicsDevice, data, outputs.Value, outputTag.Value, toDispose);
                }
                catch (Exception ee)
                {
                    Console.WriteLine(ee.Message);
                }

				sw.Stop();
				loadTime.Value = (float)sw.Elapsed.TotalMilliseconds;
			}
        }

        public void Evaluate()
        {
        }

        public void Dispose()
        {
            toDispose.SafeDisposeAll();
        }
    }

	[RootPatchNode(SystemName = "flt.library.graphics.direct3d11.staticflmsequence", Name="SequenceGeometry",
		Category = "Direct3D11", SubCategory = "Seldavik", Author = "daldetro", Help = "")]
    [ComVisible(false)]
    public class FlmStaticMeshesSequenceNode : IRootNodeInstance, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;

        private INodeParameter<string> folder;
        private INodeParameter<bool> reload;
        private IDataSink<int> index;

        private IDataSource<Spread<Geometry>> outputs;
        private IDataSource<Spread<Int3>> outputTag;
        private IDataSource<float> loadTime;

        /// <summary>
        /// Parallel lists: position i in each comes from the same file.
        /// </summary>
        List<Spread<Geometry>> geometries = new List<Spread<Geometry>>();
        List<Spread<Int3>> tags = new List<Spread<Int3>>();

        private Spread<IDisposable> toDispose = new Spread<IDisposable>();

        public FlmStaticMeshesSequenceNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }
        public void AssignContainer(global::SeldaVik.Graph.Interface.IRootNodeContainer container)
        {
            this.outputs = container.CreateDataSource<Spread<Geometry>>("Output");
            this.outputTag = container.CreateDataSource<Spread<Int3>>("Output Tag");
            this.loadTime = container.CreateDataSource<float>("Load Time");

            this.folder = container.CreateParameter<string>("Folder", "").SetStringType(StringType.Folder);
            this.folder.ValueChanged += File_ValueChanged;

            this.reload = container.CreateParameter<bool>("Reload").SetBoolBehaviour(BoolBehaviour.Bang);
            this.reload.ValueChanged += File_ValueChanged;

            this.index = container.CreateDataSink<int>("Index");
        }

        /// <summary>
        /// Rebuilds the whole sequence: releases all meshes, clears both lists, then loads each
        /// file of the folder in enumeration order.
        /// </summary>
        void File_ValueChanged(object sender, EventArgs e)
        {
            toDispose.SafeDisposeAll();
            geometries.Clear();
            tags.Clear();

            var fileSystem = fileSystemProvider.ProjectOrRootFileSystem(folder.Value, out var folderPath);
            if (fileSystem.DirectoryExists(folderPath))
            {
                var sw = Stopwatch.StartNew();

                foreach (var filePath in fileSystem.EnumerateFiles(folderPath))
                {
                    // These locals hide the output fields; each file gets its own pair of spreads,
                    // which the lists keep.
                    var outputs = new Spread<Geometry>();
                    var outputTag = new Spread<Int3>();

                    try
                    {
                        var data = fileSystem.ReadAllBytes(filePath);
                        FlareMeshReader.Load(graphicsDevice, data, outputs, outputTag, toDispose);
                        // Added only after Load returns, so a failing file adds no entry to either
                        // list and both stay the same length.
                        geometries.Add(outputs);
                        tags.Add(outputTag);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

                sw.Stop();
                // Covers the whole folder, not one file.
                loadTime.Value = (float)sw.Elapsed.TotalMilliseconds;
            }
        }

        public void Evaluate()
        {
            // Republishes the chosen spreads on every evaluation; with nothing loaded, fresh empty
            // spreads are published each time.
            if (geometries.Count > 0)
            {
                // Index is mapped onto the loaded entries by Utilities.InfiniteModIndexer with the
                // count of loaded files, and both lists are read at that position.
                int i = Utilities.InfiniteModIndexer(index.Value, geometries.Count);
                outputs.Value = geometries[i];
                outputTag.Value = tags[i];
            }
            else
            {
                outputs.Value = new Spread<Geometry>();
                outputTag.Value = new Spread<Int3>();
            }
        }

        public void Dispose()
        {
            // Releases every mesh from the last folder load; the lists still hold their spreads.
            toDispose.SafeDisposeAll();
        }
    }
}
