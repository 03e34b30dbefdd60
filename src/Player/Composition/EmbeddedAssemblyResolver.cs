/*
 * Resolves an assembly by its short name, the text before the first comma of the requested name.
 * An assembly with that short name already loaded in the current AppDomain is returned first.
 * Otherwise a manifest resource of the executing assembly is read fully into memory and loaded
 * from bytes, and null is returned when no such resource exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SeldaVik.Player.Composition
{
    public sealed class EmbeddedAssemblyResolver
    {
        private readonly string rootNamespace;        

        public EmbeddedAssemblyResolver(string rootNamespace)
        {
            this.rootNamespace = rootNamespace;
        }

        public Assembly Resolve(string name)
        {
            var shortName = name.Split(",".ToCharArray())[0];

            var appDomainAssembly = AppDomain.CurrentDomain.GetAssemblies().Where(at => at.FullName.Split(",".ToCharArray()).FirstOrDefault() == shortName)
               .FirstOrDefault();

            if (appDomainAssembly != default)
            {
                return appDomainAssembly;
            }
            
            string resName = this.rootNamespace + shortName + ".dll";
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
            if (stream == null)
            {
                return null;
            }

            // Read the stream as an array
            byte[] assemblyData = null;
            using (var br = new BinaryReader(stream))
            {
                assemblyData = br.ReadBytes((int)stream.Length);
            }
            var assembly = Assembly.Load(assemblyData);
            stream.Dispose();
            return assembly;
            
        }
    }
}
