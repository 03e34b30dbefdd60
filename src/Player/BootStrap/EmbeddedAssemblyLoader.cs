/*
 * Supplies assemblies that are stored as manifest resources in the executing assembly. The
 * constructor takes a snapshot of the assemblies already in the AppDomain and hooks AssemblyLoad
 * and AssemblyResolve, so loadedAssemblies keeps growing as more assemblies arrive.
 * LoadEmbeddedAssemblies reads a list of file names from a resource and loads each one not yet
 * present. The resolve handler answers later load requests from that list, from the AppDomain, or
 * from the resources. Both paths go through ReadAssembly, which returns a resource's raw bytes or,
 * failing that, a Deflate-compressed variant with a .cmp suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace SeldaVik.Player.BootStrap
{
    public class EmbeddedAssemblyLoader
    {
        private string rootNamespace;
        /// <summary>
        /// Holds every assembly seen so far. The constructor fills it and the AssemblyLoad handler
        /// appends to it; both lookups below search it.
        /// </summary>
        List<Assembly> loadedAssemblies = new List<Assembly>();
        public EmbeddedAssemblyLoader(string rootNamespace)
        {
            this.rootNamespace = rootNamespace;
            // find all loaded assemblies first
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
                loadedAssemblies.Add(asm);
            }
			// Nothing in this class removes these handlers, so they stay attached for the life of
			// the AppDomain.
			AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
		}

		public void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args) {
			loadedAssemblies.Add(args.LoadedAssembly);
			var asmname = args.LoadedAssembly.FullName.Split(",".ToCharArray())[0];
		}

		/// <summary>
		/// Returns null only when neither name exists as a resource. For example,
		/// "X.data.assemblies.Foo.dll" is tried first, then "X.data.assemblies.Foo.dll.cmp", whose
		/// bytes are inflated with DeflateStream.
		/// </summary>
		private byte[] ReadAssembly(string path) {

			using(Stream resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path)) {
				if(resFilestream != null) {
					MemoryStream ms = new MemoryStream();
					resFilestream.CopyTo(ms);
					return ms.ToArray();
				} 
			}

			path += ".cmp";
			using(Stream resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path)) {
				if(resFilestream == null)
					return null;
				using(MemoryStream ms = new MemoryStream()) {
					using(DeflateStream deflateStream = new DeflateStream(resFilestream, CompressionMode.Decompress)) {
						deflateStream.CopyTo(ms);
					}
					return ms.ToArray();
				}
			}
			
		}	
		
		public void LoadEmbeddedAssemblies(Assembly assembly) {
			List<string> assemblies = new List<string>();
			// The list resource holds one assembly file name per line, such as Foo.dll. If the
			// resource is absent, the list stays empty and the loop loads nothing.
			Stream stream = Assembly.GetExecutingAssembly()
				.GetManifestResourceStream(rootNamespace + ".data.assemblies.plist.dat");
			
			if(stream != null) {
				using(StreamReader sr = new StreamReader(stream)) {
					string assemblyLine;
					while((assemblyLine = sr.ReadLine()) != null) {
						assemblies.Add(assemblyLine);
					}
				}
			}

			foreach(string assemblyName in assemblies) {
				string name = Path.GetFileNameWithoutExtension(assemblyName);

				// Matches on the simple name only, the text before the first comma of FullName, so
				// an assembly already present in any version or culture stops the embedded copy
				// from loading.
				var preLoadedAssembly = loadedAssemblies.Where(aa => aa.FullName.Split(",".ToCharArray())[0] == name).FirstOrDefault();
				if(preLoadedAssembly == null) {
					string resourceName = rootNamespace + ".data.assemblies." + assemblyName;
					byte[] assemblyData = ReadAssembly(resourceName);
					Assembly.Load(assemblyData);
				}

			}
		}

		public Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			string name = args.Name.Split(",".ToCharArray())[0];
			// This first check needs an exact FullName match; the AppDomain fallback below accepts
			// any assembly whose simple name matches.
			var preLoadedAssembly = loadedAssemblies.Where(aa => aa.FullName == args.Name).FirstOrDefault();
			if(preLoadedAssembly != null)
				return preLoadedAssembly;

			// somehow still unmatched...
			var appDomainLoadedAssembly = AppDomain.CurrentDomain.GetAssemblies().Where(at => at.FullName.Split(",".ToCharArray())[0] == name).FirstOrDefault();
			if(appDomainLoadedAssembly != null) {
				return appDomainLoadedAssembly;
			}

			// The resource name is built from a fixed prefix plus the simple name and .dll.
			// Returning null tells the runtime that this handler could not supply the assembly.
			string resourceName = "SeldaVik.Player.data.assemblies." + name + ".dll";
			byte[] assemblyData = ReadAssembly(resourceName);
			if(assemblyData == null)
				return null;
			return Assembly.Load(assemblyData, null, System.Security.SecurityContextSource.CurrentAppDomain);

		}
	}
}
