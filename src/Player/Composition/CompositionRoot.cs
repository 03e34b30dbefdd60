/*
 * Builds the two Autofac containers the player resolves its services from. The constructor builds
 * a boot container with application, Direct3D 11 and input modules. It passes them a file system
 * over the entry assembly's embedded resources under the root namespace and records the build time
 * in milliseconds. LoadAppContainer later opens a child lifetime scope of that container that adds
 * patch, content, timeline, graph, embedded file system, loader and generator modules plus any
 * extra modules the caller passed, so app services can depend on boot services. AppContainer stays
 * null until LoadAppContainer has run.
 */
using Autofac;
using SeldaVik.Core.Application;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Library;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Services;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Player.Composition.Modules;
using System.Diagnostics;
using Zio;

namespace SeldaVik.Player.Composition
{
    public class CompositionRoot 
    {
        private AssemblyLister lister;
        private string rootNamespace;
        private Module[] additionalModules;
        
        public ILifetimeScope BootContainer { get; private set; }

        public ILifetimeScope AppContainer { get; private set; }

        public double LoadTime { get; private set; }

        public CompositionRoot(

            AssemblyLister lister,
            string rootNamespace,
            params Module[] additionalModules)
        {
            this.lister = lister;
            this.rootNamespace = rootNamespace;
            this.additionalModules = additionalModules;
            embeddedFs = new Zio.FileSystems.AssemblyResourcesFileSystem(System.Reflection.Assembly.GetEntryAssembly(), rootNamespace);

            
            var sw = Stopwatch.StartNew();

            var builder = new ContainerBuilder();
            builder.RegisterModule<ApplicationModule>();
            builder.RegisterModule(new Direct3d11Module(embeddedFs));                
            builder.RegisterModule<InputModule>();

            this.BootContainer = builder.Build();
            this.LoadTime = sw.Elapsed.TotalMilliseconds;
        }

        Zio.IFileSystem embeddedFs;

        public void LoadAppContainer( )
        {
            // The private overload is passed as the configuration callback, so its registrations
            // exist only in the child scope and not in BootContainer.
            this.AppContainer = this.BootContainer.BeginLifetimeScope(LoadAppContainer);            
        }

        private void LoadAppContainer(ContainerBuilder builder)
        {
            builder.RegisterModule<RootPatchModule>();
            builder.RegisterModule(new ContentModule(lister));
            builder.RegisterModule<TimelinerModule>();
            builder.RegisterModule<GraphModule>();
            builder.RegisterModule(new EmbeddedVfsModule(rootNamespace, embeddedFs));
            builder.RegisterModule(new LoaderModule(lister));
            builder.RegisterModule(new GeneratorModule(lister));

            foreach(var additionalModule in this.additionalModules)
            {
                builder.RegisterModule(additionalModule) ;
            }            
        }
    }
}
