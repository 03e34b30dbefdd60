/*
 * Builds a MainGraph by asking the root patch factory for a RootPatch, initializing it with the
 * flare context, and handing MainGraph delegates that evaluate or clear that patch.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using System;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Factory for MainGraph
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MainGraphFactory
    {
        private readonly IFlareContext flareContext;
        private readonly IGlobalNodeLister globalNodeLister;
        private readonly IRootPatchFactory rootPatchFactory;

        public MainGraphFactory(
            IFlareContext flareContext,
            IGlobalNodeLister globalNodeLister,
            IRootPatchFactory rootPatchFactory)
        {
            // Null dependencies are rejected here, so Create does not hit them later.
            if (flareContext == null)
            {
                throw new ArgumentNullException(nameof(flareContext));
            }
            if (globalNodeLister == null)
            {
                throw new ArgumentNullException(nameof(globalNodeLister));
            }
            if (rootPatchFactory == null)
            {
                throw new ArgumentNullException(nameof(rootPatchFactory));
            }
            this.flareContext = flareContext;
            this.globalNodeLister = globalNodeLister;
            this.rootPatchFactory = rootPatchFactory;
        }

        /// <summary>
        /// Create MainGraph
        /// <para>Throws an exception if an error occurs while creating MainGraph.</para>
        /// </summary>
        /// <returns>MainGraph instance</returns>
        /// <seealso cref="RootPatch"/>
        /// <seealso cref="MainGraph"/>
        public MainGraph Create()
        {
            RootPatch root = rootPatchFactory.Create();
            // The root is initialized before the graph is returned, so callers only receive an
            // initialized patch.
            root.Initialize(flareContext);

            // Both lambdas capture this root, so every later clear or evaluate through MainGraph
            // acts on the same patch instance.
            Action clearAction = () => { root.ClearPatch(); };
            Action evalAction = () => { root.Evaluate(); };

            return new MainGraph(root, evalAction, clearAction);
        }
    }
}
