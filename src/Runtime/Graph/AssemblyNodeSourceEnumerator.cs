/*
 * Holds one NodeListerSource per non-dynamic assembly reported by the AssemblyLister. The
 * constructor scans once, and Rescan rebuilds the same list in place.
 */
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A class that creates a list of NodeListerSource instances representing the "Assembly Object" of the AssemblyLister.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class AssemblyNodeSourceEnumerator: INodeListerSourceEnumerator
    {
        private readonly AssemblyLister lister;
        private List<NodeListerSource> sources = new List<NodeListerSource>();
        /// <summary>
        /// Exposes the live list rather than a copy, so holders of it see the result of later
        /// rescans.
        /// </summary>
        public IReadOnlyList<NodeListerSource> Sources { get { return sources; } }
        public AssemblyNodeSourceEnumerator(AssemblyLister lister)
        {
            this.lister = lister;
            Rescan();
        }

        public void Rescan()
        {
            // Clearing first keeps a rescan from adding each assembly a second time.
            sources.Clear();
            foreach (var assembly in lister.Assemblies)
            {
                // Exclude dynamically generated assemblies.
                if (!assembly.IsDynamic)
                {
                    NodeListerSource source = NodeListerSource.Object(assembly);
                    sources.Add(source);
                }
            }
        }
    }
}
