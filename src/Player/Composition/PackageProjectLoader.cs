/*
 * Unpacks the player's packaged app data into an in-memory file system and joins it with the
 * embedded /app/ folder, so the project loader reads everything through one file system. The main
 * package supplies the timeline, clips, global layout and every patch. Three more packages supply
 * per-item state, binary and text files under /state/. A package missing from the data file system
 * is skipped. The result is built on the first GetFileSystem call, and later calls return that
 * same instance.
 */
using SeldaVik.Core;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Core.Profiling;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Player.Composition
{
    public class PackageProjectLoader
    {
        private readonly ILogger logger;
        Zio.IFileSystem dataFileSystem;


        public PackageProjectLoader(
            Zio.IFileSystem dataFileSystem,
            ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            this.logger = logger;
            this.dataFileSystem = dataFileSystem;
        }

        /// <summary>
        /// Package locations at the root of the data file system; each one is read only if it
        /// exists there.
        /// </summary>
        readonly UPath appPackagePath = new UPath("/app.flasset");
        readonly UPath binPackagePath = new UPath("/app_bin.flasset");
        readonly UPath statePackagePath = new UPath("/app_state.flasset");
        readonly UPath txtPackagePath = new UPath("/app_txt.flasset");


        Zio.IFileSystem combinedFileSystem;
        public Zio.IFileSystem GetFileSystem()
        {
            // Cached after the first build, so the packages are unpacked at most once per loader.
            if (combinedFileSystem != null) return combinedFileSystem;

            var profileTimeTask = new ProfileTask("Building in memory app filesystem").LogBegin(this.logger);

            var memoryFileSystem = new MemoryFileSystem();
            // Created up front so /state/ exists in the result even when no package writes into
            // it.
            memoryFileSystem.CreateDirectory("/state/");

            
            // A view of the data file system rooted at /app/, so the embedded app files appear at
            // the root of the combined file system beside the unpacked ones.
            var microFlareFileSystem = new SubFileSystem(dataFileSystem, "/app/" );
            if (dataFileSystem.FileExists(this.appPackagePath))
            {
                // The whole package is read into memory, and the reader is disposed when the block
                // ends. First() throws if the package has no timeline, clips or global layout
                // item, so all three are required whenever app.flasset exists, and only the first
                // of each is used.
                using (var reader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(this.appPackagePath)))
                {   
                    memoryFileSystem.WriteAllBytes( "/timeline.json", reader.Read(reader.GetPackageOfType(DefaultContentTypes.Timeline).First()));
                    memoryFileSystem.WriteAllBytes( "/clips.json", reader.Read(reader.GetPackageOfType(DefaultContentTypes.Clips).First()));
                    memoryFileSystem.WriteAllBytes("/globallayout.json", reader.Read(reader.GetPackageOfType(DefaultContentTypes.GlobalLayout).First()));
                    var patchIds = reader.GetPackageOfType(DefaultContentTypes.Patch);
                    
                    foreach (var patchId in patchIds)
                    {
                        // The root patch goes to /root.flt, the path FlareApplication loads, and
                        // every other patch becomes its id followed by .flp, so an id printing as
                        // P1 gives /P1.flp.
                        if (patchId == RootPatch.RootPatchId)
                        {
                            memoryFileSystem.WriteAllBytes("/root.flt", reader.Read(patchId));
                        }
                        else 
                        {
                            memoryFileSystem.WriteAllBytes("/" + patchId.ToString() + ".flp", reader.Read(patchId));
                        }
                    }

                    // Used only for timing: each patch is parsed again from the file just written
                    // and the result is dropped, so nothing the loader later reads changes.
                    if(PlayerConfiguration.ShowPatchDeserializationTimings)
                    {
                        foreach (var patchId in patchIds)
                        {
                            if (patchId == RootPatch.RootPatchId)
                            {
                                var profileTask = new ProfileTask("Deserialize root");
                                PatchDTO patchDTO = JsonConvert.DeserializeObject<PatchDTO>(memoryFileSystem.ReadAllText("/root.flt"));
                                 profileTask.LogEnd(logger);
                            }
                            else
                            {
                                var profileTask = new ProfileTask("Deserialize " + patchId.ToString());
                                PatchDTO patchDTO = JsonConvert.DeserializeObject<PatchDTO>(memoryFileSystem.ReadAllText("/" + patchId.ToString() + ".flp"));                            
                                profileTask.LogEnd(logger);
                            }
                        }
                    }
                    
                }

            }

            //Read state for each node.
            //  /state/<nodeid>.state
            if (dataFileSystem.FileExists(this.statePackagePath))
            {
                // Each item is written under /state/ as its id plus .state; the binary and text
                // packages below use the same scheme with .bin and .txt, so one id can have all
                // three files.
                using (var reader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(this.statePackagePath)))
                {
                    foreach (var file in reader.Items)
                    {
                        var bytes = reader.Read(file.Id);
                        memoryFileSystem.WriteAllBytes("/state/" + file.Id+".state" , bytes);
                    }
                }
            }
            if (dataFileSystem.FileExists(this.binPackagePath))
            {
                using (var reader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(this.binPackagePath)))
                {
                    foreach (var file in reader.Items)
                    {
                        var bytes = reader.Read(file.Id);
                        memoryFileSystem.WriteAllBytes("/state/" + file.Id + ".bin", bytes);
                    }
                }
            }
            if (dataFileSystem.FileExists(this.txtPackagePath))
            {
                using (var reader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(this.txtPackagePath)))
                {
                    foreach (var file in reader.Items)
                    {
                        var bytes = reader.Read(file.Id);
                        memoryFileSystem.WriteAllBytes("/state/" + file.Id + ".txt", bytes);
                    }
                }
            }


            // The memory file system is added last, so it is searched before the embedded app
            // folder for the same path.
            var combinedFilesystem = new AggregateFileSystem();
            combinedFilesystem.AddFileSystem(microFlareFileSystem);
            combinedFilesystem.AddFileSystem(memoryFileSystem);
            profileTimeTask.LogEnd(this.logger);
            combinedFileSystem = combinedFilesystem;
            return combinedFilesystem;




        }
    }
}
