using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A class that manages the list of all node metadatas obtained from N node listers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GlobalNodeLister : IGlobalNodeLister
    {
        /// <summary>
        /// Comparator class between nodes
        /// </summary>
        private class NodeComparer : IComparer<INodeMetadata>
        {
            /// <summary>
            /// Compare two nodes and determine priority for sorting
            /// </summary>
            /// <param name="x">Metadata of first node</param>
            /// <param name="y">Metadata of the second node</param>
            /// <returns>Negative if x should come first, positive if y should come first, otherwise 0</returns>
            public int Compare(INodeMetadata x, INodeMetadata y)
            {
                // Nodes are ordered by Name first, then by Category. Two nodes that match on both
                // compare as equal, and List.Sort does not keep their original relative order.
                int first = x.Name.CompareTo(y.Name);
                if (first == 0)
                {
                    first = x.Category.CompareTo(y.Category);
                }

                return first;
            }
        }
        private readonly ILogger logger;
        /// <summary>
        /// The nodes are grouped by patch type. Each list is sorted only at the end of Scan, so
        /// before that it is in registration order.
        /// </summary>
        private Dictionary<Type, List<INodeMetadata>> nodesperpatch = new Dictionary<Type, List<INodeMetadata>>();
        /// <summary>
        /// Keys are stored lower-cased, so system name lookups and duplicate checks ignore case.
        /// </summary>
        private Dictionary<string, INodeMetadata> systemnames = new Dictionary<string, INodeMetadata>();
        private IEnumerable<INodeLister> nodeListers;
        private IEnumerable<INodeListerSourceEnumerator> sourceEnumerators;
        /// <summary>
        /// This event occurs when the operator metadata list creation is completed.
        /// </summary>
        public event EventHandler ScanCompleted;

        /// <summary>
        /// Patch type list 
        /// </summary>
        public IEnumerable<Type> PatchTypes { get { return nodesperpatch.Select(kvp => kvp.Key); } }

        public GlobalNodeLister(
            ILogger logger,
            IEnumerable<INodeLister> nodeListers,
            IEnumerable<INodeListerSourceEnumerator> sourceEnumerators)
        {
            this.logger = logger;
            this.sourceEnumerators = sourceEnumerators;
            this.nodeListers = nodeListers;
        }
        /// <summary>
        /// Immediately start to search all operator metadata
        /// </summary>
        public void Scan()
        {
            // A rescan starts from empty maps. Without this, names registered by the previous scan
            // would be reported as duplicates.
            nodesperpatch.Clear();
            systemnames.Clear();
            foreach (var source in sourceEnumerators)
            {
                foreach (var listersource in source.Sources)
                {
                    foreach (var lister in nodeListers)
                    {
                        // Every lister is given every source. If two listers return the same node
                        // from one assembly, Register throws on the duplicate system name.
                        IReadOnlyList<INodeMetadata> operators = lister.Process(listersource);
                        Register(operators);
                    }
                }
            }
            foreach (var list in nodesperpatch.Values)
            {
                // Sort the list of operators by name and category.
                list.Sort(new NodeComparer());
            }
            // The event is raised only after all lists are sorted. A duplicate name throws before
            // this point, so subscribers are not notified.
            ScanCompleted?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Register the list of operators.
        /// </summary>
        /// <param name="nodelist">Node metadata list</param>
        /// <exception cref="System.InvalidOperationException">If a system name is already registered.</exception>
        private void Register(IEnumerable<INodeMetadata> nodelist)
        {
            foreach (var nodemetadata in nodelist)
            {
                // System names are compared case-insensitively. For example "Add" and "add"
                // collide and cause an exception.
                string systemname = nodemetadata.SystemName.ToLower();
                if (systemnames.ContainsKey(systemname))
                {
                    throw new InvalidOperationException($"Duplicate system name detected {systemname}");
                }

                systemnames.Add(nodemetadata.SystemName.ToLower(), nodemetadata);
                List<INodeMetadata> list;
                if (!nodesperpatch.ContainsKey(nodemetadata.PatchType))
                {
                    list = new List<INodeMetadata>();
                    nodesperpatch.Add(nodemetadata.PatchType, list);
                }
                else
                {
                    list = nodesperpatch[nodemetadata.PatchType];
                }
                // The system name check above already rejects a repeated node, so this Contains
                // check only stops an identical instance from being added twice.
                if (!list.Contains(nodemetadata))
                {
                    list.Add(nodemetadata);
                }
            }
        }
        /// <summary>
        /// Get the metadata list of the T type patch.
        /// </summary>
        /// <typeparam name="T">Type to get node metadata list</typeparam>
        /// <returns>Corresponding node list or empty list</returns>
        public List<INodeMetadata> GetNodeList<T>() where T: AbstractPatch
        {
            return GetNodeList(typeof(T));
        }
        /// <summary>
        /// Get metadata list for patch of the given type.
        /// </summary>
        /// <param name="patchtype">Type to get node metadata list</param>
        /// <returns>Corresponding node list or empty list</returns>
        public List<INodeMetadata> GetNodeList(Type patchtype)
        {
            if (nodesperpatch.ContainsKey(patchtype))
            {
                // This returns the live internal list. Changes made by the caller affect the
                // catalogue, and the next Scan clears the list.
                return nodesperpatch[patchtype];
            }
            else
            {
                // An unknown patch type gets a new empty list, not null. Adding to that list does
                // not register anything.
                return new List<INodeMetadata>();
            }
        }
        /// <summary>
        /// Find metadata for an operator with the given system name
        /// </summary>
        /// <param name="systemname">System name string to search</param>
        /// <param name="metadata">Found metadata (If it is not found, it returns null.)</param>
        /// <returns>Returns whether the metadata was found.</returns>
        public bool TryFindBySystemName(string systemname, out INodeMetadata metadata)
        {
            // The name is lower-cased here to match the stored keys. A null systemname throws when
            // ToLower is called.
            if (systemnames.ContainsKey(systemname.ToLower()))
            {
                metadata = systemnames[systemname.ToLower()];
                return true;
            }
            metadata = null;
            return false;
        }
        /// <summary>
        /// Find metadata for an operator with the given system name.
        /// If you cannot find it, return null.
        /// </summary>
        /// <param name="systemname">System name string to search</param>
        /// <returns>Found metadata (If it is not found, it returns null.)</returns>
        public INodeMetadata FindBySystemName(string systemname)
        {
            TryFindBySystemName(systemname, out INodeMetadata metadata);
            return metadata;
        }
    }
}
