/*
 * Drives the player from startup to exit. The constructor lists assemblies from the current domain
 * and the executable's folder, builds the boot container and logs load timings. When the splash is
 * enabled, it also creates the render window, wires the quit handlers and prepares the splash
 * drawer. Run hands a callback to SharpDX's render loop. The first pass draws the splash and then
 * loads the app synchronously, and later passes fade the splash out before running one frame per
 * pass. Load builds the app container, loads the project from the packaged file system and finds
 * the presentable that ends each frame. Every quit path goes through Dispose.
 */
using SeldaVik.Player.Composition.SplashScreen;
using SeldaVik.Player.Composition.ShaderLoader;
using Autofac;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Input;
using SeldaVik.Core.IO;
using SeldaVik.Core.Library;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Core.Services;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Model;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.Mathematics.Interop;
using SharpDX.Windows;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using static SeldaVik.Player.Composition.ApplicationMainLoop;

namespace SeldaVik.Player.Composition
{
    public class FlareApplication : IDisposable
    {        
        private Project project;                
        private readonly CompositionRoot compositionRoot;        
        private readonly string rootNamespace;
        private ApplicationMainLoop mainloop;
        private ApplicationQuitRequest quitRequest;

        /// <summary>
        /// Handed to the project loader as the root assembly name only when
        /// PlayerConfiguration.AssemblyMerged is set; otherwise null is handed over.
        /// </summary>
        const string mergedAssemblyName = "SeldaVik.App";
        bool appLoaded = false;
        bool quitting = false;
        IPresentable presentable;
        ILogger logger;

        public FlareApplication(
           
            string rootNamespace,
            double assemblyLoadTime,
            params Module[] additionalModules)
        {
            this.rootNamespace = rootNamespace;

            var lister = new AssemblyLister();
            lister.AddDomain();
            lister.AddFolder(System.IO.Path.GetDirectoryName(Application.ExecutablePath), false);
            this.compositionRoot = new CompositionRoot(lister, rootNamespace, additionalModules);
            

            // The logger comes from the boot container, so it is usable before the app container
            // exists.
            this.logger = compositionRoot.BootContainer.Resolve<ILogger>();
            this.logger.Log(NotificationSeverity.Warning, $"Assemblies loaded in {assemblyLoadTime} ms");
            this.logger.Log(NotificationSeverity.Warning, $"Composition loaded in {this.compositionRoot.LoadTime} ms");

            if(PlayerConfiguration.EnableSlashScreen)
            {
                var sw = Stopwatch.StartNew();
                var factory = compositionRoot.BootContainer.Resolve<IRenderWindowFactory>();

                this.renderWindow = factory.CreateRenderWidow(new DelegateNamed(() => ""),
                    new RenderWindowCreationOptions()
                    {
                        CompositionMode = WindowCompositionMode.Disabled,
                        EnableDirect2d = true,
                        EnableDirect3dRendering = true,
                        PreferFlipSequential = false
                    }
                );

                // Escape quits only when QuitOnEscape is set, while disposal of the form leads to
                // Dispose through Control_Disposed whatever the setting.
                if(PlayerConfiguration.QuitOnEscape)
                {
                    this.renderWindow.RenderForm.KeyDown += Frm_KeyDown;
                }
                this.renderWindow.RenderForm.Disposed += Control_Disposed;

                var graphicsDevice = compositionRoot.BootContainer.Resolve<SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice>();
                // The splash draws with cached shaders, so the cache is read from the embedded files
                // before its drawer is made.
                var splashFileSystem = compositionRoot.BootContainer.Resolve<SplashFileSystem>().fileSystem;
                compositionRoot.BootContainer.Resolve<EmbeddedShaderBuilder>().Load(new FileSystemProvider(splashFileSystem, splashFileSystem, splashFileSystem, splashFileSystem, null));
                this.splashScreenDrawer = new SplashScreenDrawer(graphicsDevice, this.renderWindow);
                this.logger.Log(NotificationSeverity.Warning, $"Splash Screen created in {sw.Elapsed.TotalMilliseconds}");
            }
           

        }
        RenderWindow renderWindow;
        public RenderWindow RenderWindow => renderWindow;


        SplashScreenDrawer splashScreenDrawer;


        public void Run()
        {
            // RenderLoop.Run calls the callback repeatedly while the form's message loop is idle
            // and returns once the form closes.
            RenderLoop.Run(renderWindow.RenderForm, () =>
            {
                // After Dispose has set quitting, passes do nothing, so no graph is evaluated
                // while the application exits.
                if (quitting) return;
                if(!appLoaded)
                {
                    // The splash is drawn and presented before Load blocks, so the window shows it
                    // during loading; Load runs only on passes before appLoaded is set, which
                    // happens at its end.
                    if(this.splashScreenDrawer != null)
                    {
                        this.splashScreenDrawer.Draw();
                    }

                    Load();

                    return;
                }
                else
                {
                    if (this.splashScreenDrawer != null)
                    {
                        // Draw returns true while the splash is still fading, so app frames start
                        // only after the fade time has passed since AppLoaded.
                        if(!splashScreenDrawer.Draw())
                        {
                            Frame();
                        }
                    }
                    else 
                    {
                        Frame();
                    }
                    
                }

            });
        }

      
        private void Load()
        {
            // The app scope must exist before its registrations are scanned below.
            compositionRoot.LoadAppContainer();

            // Each registration whose implementation type carries ApplicationServiceAttribute is
            // resolved once, boot container first and then the app scope, so those services are
            // created at load rather than on first use; the returned instances are not kept here.
            foreach (var registration in this.compositionRoot.BootContainer.ComponentRegistry.Registrations)
            {
                if (registration.Activator.LimitType.HasAttribute<ApplicationServiceAttribute>())
                {
                    this.compositionRoot.BootContainer.Resolve(registration.Activator.LimitType);                    
                }
            }

            foreach (var registration in this.compositionRoot.AppContainer.ComponentRegistry.Registrations)
            {
                if (registration.Activator.LimitType.HasAttribute<ApplicationServiceAttribute>())
                {
                    this.compositionRoot.AppContainer.Resolve(registration.Activator.LimitType);
                }
            }


            Zio.IFileSystem dataFileSystem = new Zio.FileSystems.AssemblyResourcesFileSystem(System.Reflection.Assembly.GetEntryAssembly(), this.rootNamespace + ".data");
            this.project = this.compositionRoot.AppContainer.Resolve<Project>();
            var applicationState = this.compositionRoot.AppContainer.Resolve<FlareApplicationContext>();

            var lister = compositionRoot.AppContainer.Resolve<IGlobalNodeLister>();

            TypeConverterRegistry.Registry = compositionRoot.AppContainer.Resolve<TypeConverterRegistry>();

            // The same path PackageProjectLoader writes the root patch to in its in-memory file
            // system.
            const string rootPatchPath = "/root.flt";             
            var sw = Stopwatch.StartNew();
            this.logger.Log(NotificationSeverity.Info, "Loading application - begin");

            var projectLoader = this.compositionRoot.AppContainer.Resolve<ProjectLoader>();
            var packagedLoader = this.compositionRoot.AppContainer.Resolve<PackageProjectLoader>();

            // Subscribed before the project loads, so a quit requested by anything the loaded
            // graph runs reaches Dispose.
            this.quitRequest = compositionRoot.AppContainer.Resolve<ApplicationQuitRequest>();
            this.quitRequest.QuitRequested += QuitRequest_QuitRequested;

            // The combined file system of the embedded app folder and the unpacked packages; the
            // project loader reads the root patch from it.
            var fileSystem = packagedLoader.GetFileSystem();
            string rootDll = null;

            if(PlayerConfiguration.AssemblyMerged)
            {
                rootDll = mergedAssemblyName;
            }
            projectLoader.Load(fileSystem , rootPatchPath, "/", rootDll);

            this.logger.Log(NotificationSeverity.Warning, $"Loading application - end in {sw.Elapsed.TotalMilliseconds} milliseconds");

            // The main loop can be made only now, since it takes the loaded project's main graph.
            this.mainloop = new ApplicationMainLoop(
                   applicationState,
                   this.project.MainGraph);
            // Throws when no presentable is found, so Load stops before appLoaded is set.
            FindPresentable();

            // Forces one evaluation of the root patch with the app's context before the first
            // frame runs.
            if(PlayerConfiguration.PrewarmPatches)
            {
                var patch = project.MainGraph.RootPatch as RootPatch;
                var context = this.compositionRoot.AppContainer.Resolve<IFlareContext>();
                patch.Evaluator.EvaluateForced(context);
            }

           

            // Collects garbage left over from loading before frames start, then marks the app
            // loaded so Run switches to frames; the splash is told last so its fade timer starts
            // from here.
            GC.Collect();
            this.appLoaded = true;

            if(this.splashScreenDrawer  != null)
            {
                this.splashScreenDrawer.AppLoaded();
            }
        }

        private void FindPresentable()
        {
            // Only the first IFlareControlState found is checked; if it is not also IPresentable,
            // the method throws even if another control state is.
            var controlState = project.MainGraph.RootPatch.FindFirstOfType<IFlareControlState>();
            if (controlState is IPresentable) {
                this.presentable = controlState as IPresentable;
            }
            if (this.presentable == null) throw new InvalidOperationException("No presentable found");
        }

        private void QuitRequest_QuitRequested(object sender, EventArgs e)
        {
            Dispose();
        }


        private void Frm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Dispose();
            }
        }

        private void Control_Disposed(object sender, EventArgs e)
        {
            Dispose();
        }

        private void Frame()
        {
            this.mainloop.Begin();
            this.mainloop.Evaluate();
            this.mainloop.End();
            // A quit requested while the frame ran has disposed the graph, so nothing is presented.
            if (!quitting) this.presentable.Present();
        }

        /// <summary>
        /// Once quitting is set, further calls do nothing, since the Escape key, the quit request
        /// and the form's Disposed event all lead here. The main graph is disposed before the boot
        /// container, and then the Windows Forms message loop is told to exit.
        /// </summary>
        public void Dispose()
        {
            if (!quitting)
            {
                quitting = true;
                this.project.MainGraph.Dispose();                
                compositionRoot.BootContainer.Dispose();
                Application.Exit();
            }
        }
    }

   
}
