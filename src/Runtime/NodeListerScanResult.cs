/*
 * Carries a read-only list of strings recorded as failed assembly loads from a node-lister scan,
 * and a null list is refused.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Logging;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Runtime
{
    #region Events

    [ComVisible(false)]
    public class NodeListerScanResult
    {
        public readonly IReadOnlyList<string> FailedAssemblyLoads;

        public NodeListerScanResult(IReadOnlyList<string> failedAssemblyLoads)
        {
            if (failedAssemblyLoads == null) throw new ArgumentNullException(nameof(failedAssemblyLoads));
            this.FailedAssemblyLoads = failedAssemblyLoads;
        }

        /// <summary>
        /// Builds a fresh instance with an empty array on every access, so results should not be
        /// compared by reference.
        /// </summary>
        public static NodeListerScanResult NoError => new NodeListerScanResult(new string[0]);
    }

    #endregion
}
