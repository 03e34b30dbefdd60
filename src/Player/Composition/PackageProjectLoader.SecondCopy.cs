/*
 * Unpacks the player's packaged project from a data file system into an in-memory file system,
 * then layers that with the data system's /app/ folder so callers see both through one file
 * system. GetFileSystem does this work on its first call and caches the result, so later calls
 * return the same instance and do not see later changes to the package files. The main package
 * supplies timeline, clips, global layout and patch files at the root. Three optional packages
 * supply per-item files under /state/, with extensions .state, .bin and .txt. Each package is read
 * whole into memory and disposed once its entries are copied.
 */
namespace SeldaVik.Player.Composition
{
    using SeldaVik.Core;
    using SeldaVik.Core.IO.Package;
    using SeldaVik.Core.Profiling;
    using SeldaVik.Core.Serialization.Graph;
    using SeldaVik.Graph.Model.Root;
    using SeldaVik.Player.Core.Composition;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using static SeldaVik.Core.Library.DefaultContentTypes;
    using Zio;
    using Zio.FileSystems;

    [ComVisible(false)]
    public class PackageProjectLoader
    {
        private readonly ILogger logger;
        private IFileSystem dataFileSystem;
        /// <summary>
        /// Null until the first GetFileSystem call finishes, then holds the cached aggregate that
        /// every later call returns.
        /// </summary>
        private IFileSystem combinedFileSystem;

        /// <summary>
        /// Package locations at the root of the data file system; a package that is not there is
        /// skipped rather than treated as an error.
        /// </summary>
        private readonly UPath appPackagePath = "/app.flasset";
        private readonly UPath binPackagePath = "/app_bin.flasset";
        private readonly UPath statePackagePath = "/app_state.flasset";
        private readonly UPath txtPackagePath = "/app_txt.flasset";

        /// <summary>
        /// Only logger is null-checked here; dataFileSystem is first used when GetFileSystem runs.
        /// </summary>
        public PackageProjectLoader(IFileSystem dataFileSystem, ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            this.logger = logger;
            this.dataFileSystem = dataFileSystem;
        }

        public IFileSystem GetFileSystem()
        {
            if (combinedFileSystem != null)
            {
                return combinedFileSystem;
            }

            var task = new ProfileTask("Building in memory app filesystem").LogBegin(logger);

            var fs = new MemoryFileSystem();
            // Created before any writes because all three state loops below write into this
            // directory.
            fs.CreateDirectory("/state/");

            // A view rooted at the data system's /app/ folder, attached below as the second layer
            // of the combined file system.
            var appPackageFs = new SubFileSystem(dataFileSystem, "/app/");

            if (dataFileSystem.FileExists(appPackagePath))
            {
                using (var package = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(appPackagePath)))
                {
                    // First() throws if the main package has no entry of a type, so a present app
                    // package must contain at least one timeline, clips and global layout entry.
                    fs.WriteAllBytes("/timeline.json", package.Read(package.GetPackageOfType(Timeline).First()));
                    fs.WriteAllBytes("/clips.json", package.Read(package.GetPackageOfType(Clips).First()));
                    fs.WriteAllBytes("/globallayout.json", package.Read(package.GetPackageOfType(GlobalLayout).First()));

                    var patches = package.GetPackageOfType(Patch);
                    foreach (var patchId in patches)
                    {
                        // The root patch becomes /root.flt; any other patch is named by its id, so
                        // patch id X becomes /X.flp.
                        if (patchId == RootPatch.RootPatchId)
                        {
                            fs.WriteAllBytes($"/root.flt", package.Read(patchId));
                        }
                        else
                        {
                            fs.WriteAllBytes($"/{patchId}.flp", package.Read(patchId));
                        }
                    }

                    // Times JSON deserialization of each patch for the log; it reads the in-memory
                    // copies, so it has to run after the writes above.
                    if (PlayerConfiguration.ShowPatchDeserializationTimings)
                    {
                        foreach (var patchId in patches)
                        {
                            if (patchId == RootPatch.RootPatchId)
                            {
                                var deserializationTask = new ProfileTask("Deserialize root");
                                var patchDto = JsonConvert.DeserializeObject<PatchDTO>(fs.ReadAllText($"/root.flt"));
                                deserializationTask.LogEnd(logger);
                            }
                            else
                            {
                                var deserializationTask = new ProfileTask($"Deserialize {patchId}");
                                var patchDto = JsonConvert.DeserializeObject<PatchDTO>(fs.ReadAllText($"/{patchId}.flp"));
                                deserializationTask.LogEnd(logger);
                            }
                        }
                    }
                }
            }

            if (dataFileSystem.FileExists(statePackagePath))
            {
                using (var stateReader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(statePackagePath)))
                {
                    // Each entry with id X becomes /state/X.state; the bin and txt packages below
                    // follow the same pattern with their own extensions.
                    foreach (var item in stateReader.Items)
                    {
                        var stateBytes = stateReader.Read(item.Id);
                        fs.WriteAllBytes($"/state/{item.Id}.state", stateBytes);
                    }
                }
            }

            if (dataFileSystem.FileExists(binPackagePath))
            {
                using (var stateReader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(binPackagePath)))
                {
                    foreach (var item in stateReader.Items)
                    {
                        var stateBytes = stateReader.Read(item.Id);
                        fs.WriteAllBytes($"/state/{item.Id}.bin", stateBytes);
                    }
                }
            }

            if (dataFileSystem.FileExists(txtPackagePath))
            {
                using (var stateReader = PackageReader.FromByteArray(dataFileSystem.ReadAllBytes(txtPackagePath)))
                {
                    foreach (var item in stateReader.Items)
                    {
                        var stateBytes = stateReader.Read(item.Id);
                        fs.WriteAllBytes($"/state/{item.Id}.txt", stateBytes);
                    }
                }
            }

            // Combines the unpacked in-memory files with the /app/ view so one file system serves
            // both.
            var aggregateFileSystem = new AggregateFileSystem();
            aggregateFileSystem.AttachFileSystems(fs, appPackageFs);

            task.LogEnd(logger);

            // Cached so that repeated calls skip unpacking the packages again.
            combinedFileSystem = aggregateFileSystem;
            return aggregateFileSystem;
        }
    }
}
