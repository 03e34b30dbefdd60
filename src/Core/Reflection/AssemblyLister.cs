using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Reflection
{
    /// <summary>
    /// A utility class used to collate a list of <see cref="Assembly"/> objects to process, for attribute search, etc.
    /// </summary>
    [ComVisible(false)]
    public class AssemblyLister
    {
        /// <summary>
        /// Holds each assembly once, in the order it was first added; Add rejects duplicates by
        /// reference.
        /// </summary>
        List<Assembly> assemblies;

        /// <summary>
        /// Gets the assemblies.
        /// </summary>
        /// <value>The assemblies.</value>
        public IReadOnlyList<Assembly> Assemblies => assemblies;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyLister"/> class.
        /// </summary>
        public AssemblyLister()
        {
            assemblies = new List<Assembly>();
        }

        /// <summary>
        /// Adds the assemblies container in a folder.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="recurse">if set to <c>true</c> [recurse].</param>
        public void AddFolder(string path, bool recurse = false)
        {
            // A missing folder is ignored silently rather than raising an error.
            if (Directory.Exists(path))
            {
                var paths = Directory.GetFiles(path, "*.dll", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                foreach (var assemblyPath in paths)
                {
                    // Files that fail to load, such as native DLLs or bad images, are skipped so
                    // one bad file does not stop the scan.
                    try
                    {
                        // LoadFile loads by exact path, so the same assembly found in two folders
                        // can end up as two distinct Assembly objects.
                        var assembly = Assembly.LoadFile(assemblyPath);
                        Add(assembly);
                    }
                    catch
                    { }
                } 
            }
        }
        /// <summary>
        /// Adds the current domain.
        /// </summary>
        public void AddDomain()
        {
            // Dynamic assemblies are excluded because GetExportedTypes throws
            // NotSupportedException on them.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            AddRange(assemblies.Where(a => !a.IsDynamic).ToArray());
        }

        /// <summary>
        /// Adds an assembly.
        /// </summary>
        /// <param name="a">The assembly.</param>
        public void Add(Assembly a)
        {
            if (a == null)
                throw new ArgumentNullException("a");

            // Contains is a linear scan, so adding n assemblies costs O(n²) comparisons.
            if (!Assemblies.Contains(a))
                assemblies.Add(a);
        }

        /// <summary>
        /// Adds the given assemblies to the list to process.
        /// </summary>
        /// <param name="assemblies">The assemblies.</param>
        public void AddRange(params Assembly[] assemblies)
        {
            for (int i = 0; i < assemblies.Length; ++i)
            {
                Add(assemblies[i]);
            }
        }
    }

    /// <summary>
    /// Raises TypeFound for every exported concrete class assignable to TType that carries
    /// TAttribute.
    /// </summary>
    [ComVisible(false)]
    public class AttributedTypeFinder<TType, TAttribute> where TAttribute : Attribute
    {
        public event EventHandler<AttributedTypeFoundEventArgs<TAttribute>> TypeFound;

        public void Search(IReadOnlyList<Assembly> assemblies)
        {
            for (int i = 0; i < assemblies.Count; ++i)
            {
                ProcessAssembly(assemblies[i]);
            }
        }

        void ProcessAssembly(Assembly assembly)
        {
            Type tType = typeof(TType);
            // GetExportedTypes is outside the try, so an assembly whose types cannot be loaded
            // throws out of Search and stops the remaining assemblies.
            foreach (var type in assembly.GetExportedTypes())
            {
                try
                {
                    // Interfaces, structs and abstract classes are never reported even when they
                    // carry the attribute.
                    if (tType.IsAssignableFrom(type) && !type.IsAbstract && type.IsClass)
                    {
                        var customAttribute = type.GetCustomAttribute<TAttribute>();
                        if (customAttribute != null)
                        {
                            // With no subscribers the search still runs but reports nothing.
                            if (TypeFound != null)
                                TypeFound(this, new AttributedTypeFoundEventArgs<TAttribute>(type, customAttribute));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    [ComVisible(false)]
    public class AttributedTypeFoundEventArgs<TAttribute> : EventArgs where TAttribute : Attribute
    {
        public readonly Type Type;
        public readonly TAttribute Attribute;
        public AttributedTypeFoundEventArgs(Type type, TAttribute attribute)
        {
            // Both values are required, so handlers can use Type and Attribute without null
            // checks.
            if (type == null)
                throw new ArgumentNullException("type");
            if (attribute == null)
                throw new ArgumentNullException("attribute");
            Type = type;
            Attribute = attribute;
        }
    }
}
