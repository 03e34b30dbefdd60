/*
 * Builds a text report of the Direct3D 11 resources held by the device's resource tracker. It
 * gives counts of shaders, views, buffers, constant buffers and 1D, 2D and 3D textures, plus the
 * estimated memory for each kind and in total. PoolInfo walks the tracked resources first and then
 * the resources behind tracked views. It records each native pointer, so a resource reached twice
 * adds to the counts only once. The tallies go into a ResourceTrackerInfo value, and its ToString
 * gives the report. The last report is kept and returned unchanged while the node is disabled.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Diagnostics;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;

using SharpDXDevice = SharpDX.Direct3D11.Device;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class GraphicsDeviceStats
    {
        /// <summary>
        /// A new zeroed value is made for each enabled PoolInfo call, so counts never build up
        /// across calls.
        /// </summary>
        private struct ResourceTrackerInfo
        {
            public int ViewCount;
            public int ShaderCount;
            public int BufferCount;
            public int ConstantBufferCount;
            public int Texture1dCount;
            public int Texture2dCount;
            public int Texture3dCount;

            /// <summary>
            /// Memory sums are long, so adding many size estimates past 2 GiB cannot overflow as an
            /// int would.
            /// </summary>
            public long ConstantBufferMemory;
            public long BufferMemory;
            public long Texture1dMemory;
            public long Texture2dMemory;
            public long Texture3dMemory;

            /// <summary>
            /// Adds only the five memory fields; the counts and the shader count play no part in
            /// the total.
            /// </summary>
            public long TotalMemory
            {
                get
                {
                    return BufferMemory +
                           ConstantBufferMemory +
                           Texture1dMemory +
                           Texture2dMemory +
                           Texture3dMemory;
                }
            }
            
            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.AppendLine("Shader Count      : " + ShaderCount.ToString());
                sb.AppendLine("View Count        : " + ViewCount.ToString());
                sb.AppendLine("Buffer Count      : " + BufferCount.ToString());
                sb.AppendLine("CBuffer Count     : " + ConstantBufferCount.ToString());
                sb.AppendLine("Texture1d Count   : " + Texture1dCount.ToString());
                sb.AppendLine("Texture2d Count   : " + Texture2dCount.ToString());
                sb.AppendLine("Texture3d Count   : " + Texture3dCount.ToString());

                // The n0 format adds group separators and no decimals using the current culture,
                // e.g. 1048576 shows as 1,048,576 in an English culture.
                sb.AppendLine(string.Format("Buffer Memory     : {0:n0}", BufferMemory));
                sb.AppendLine(string.Format("CBuffer Memory    : {0:n0}", ConstantBufferMemory));
                sb.AppendLine(string.Format("Texture1d Memory  : {0:n0}", Texture1dMemory));
                sb.AppendLine(string.Format("Texture2d Memory  : {0:n0}", Texture2dMemory));
                sb.AppendLine(string.Format("Texture3d Memory  : {0:n0}", Texture3dMemory));
                sb.AppendLine(string.Format("Total Memory      : {0:n0}", TotalMemory));

                return sb.ToString();
            }
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Starts empty, so calling with enabled false before any enabled call returns an empty
        /// string.
        /// </summary>
        private string lastReport = "";
        /// <summary>
        /// Native pointers already counted in the current pass; they are compared by address, so
        /// two wrappers around the same native resource count once.
        /// </summary>
        private List<IntPtr> processedResources = new List<IntPtr>();

        public GraphicsDeviceStats(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.stats.resourceTrackerInfo", "ResourceTrackerInfo", "Direct3D11", SubCategory = "DebugViews", Author = "jsmith", Help = "")]
        [Operator(false)]
        public string PoolInfo([Default(true)] bool enabled)
        {
            if (enabled)
            {
                var resourceTracker = graphicsDevice.ResourceFactory.ResourceTracker;

                // Cleared first so pointers seen in an earlier report do not suppress counting in
                // this one.
                processedResources.Clear();
                var reportInfo = new ResourceTrackerInfo();
                var resources = resourceTracker.Resources;                
                var resourceViews = resourceTracker.ResourceViews;

                                
                // Taken straight from the tracker's collection size, with no duplicate check.
                reportInfo.ShaderCount = resourceTracker.Shaders.Count;

                foreach (var resource in resources)
                {
                    if (!processedResources.Contains(resource.NativePointer))
                    {
                        // A buffer counts as a constant buffer when ConstantBuffer is among its
                        // bind flags, even alongside other flags; otherwise it counts as a general
                        // buffer.
                        var buffer = resource as Buffer;
                        if (buffer != null)
                        {
                            if (buffer.Description.BindFlags.HasFlag(BindFlags.ConstantBuffer))
                            {
                                reportInfo.ConstantBufferCount++;
                                reportInfo.ConstantBufferMemory += resource.EstimateResourceSize();
                            }
                            else
                            {
                                reportInfo.BufferCount++;
                                reportInfo.BufferMemory += resource.EstimateResourceSize();
                            }
                        }

                        // These type tests run independently of the buffer branch and of each
                        // other; each matching test adds the full size estimate once more.
                        if (resource is Texture1D)
                        {
                            reportInfo.Texture1dCount++;
                            reportInfo.Texture1dMemory += resource.EstimateResourceSize();
                        }
                        if (resource is Texture2D)
                        {
                            reportInfo.Texture2dCount++;
                            reportInfo.Texture2dMemory += resource.EstimateResourceSize();
                        }
                        if (resource is Texture3D)
                        {
                            reportInfo.Texture3dCount++;
                            reportInfo.Texture3dMemory += resource.EstimateResourceSize();
                        }

                        // The pointer is recorded only after counting, so the view pass below
                        // skips resources already tallied here.
                        processedResources.Add(resource.NativePointer);
                    }
                }

                foreach (var view in resourceViews)
                {
                    // Every view is counted, even when its resource was already tallied; e.g. two
                    // views of one 2D texture that is not in the resource list give ViewCount 2
                    // and Texture2dCount 1.
                    reportInfo.ViewCount++;

                    // The using statement takes the following if statement as its body, so the
                    // resource fetched from the view is disposed after that check and its
                    // counting.
                    using (var resource = view.Resource)
                    if (!processedResources.Contains(resource.NativePointer))
                    {
                        // The view gives only the base resource, so the concrete type is found by
                        // querying each interface; each query result is disposed here, and the
                        // resource is disposed when its using block ends.
                        using (var buffer = resource.QueryInterfaceOrNull<Buffer>())
                        {
                            if (buffer != null)
                            {
                                if (buffer.Description.BindFlags.HasFlag(BindFlags.ConstantBuffer))
                                {
                                    reportInfo.ConstantBufferCount++;
                                    reportInfo.ConstantBufferMemory += resource.EstimateResourceSize();
                                }
                                else
                                {
                                    reportInfo.BufferCount++;
                                    reportInfo.BufferMemory += resource.EstimateResourceSize();
                                }
                            }
                        }

                        using (var d = resource.QueryInterfaceOrNull<Texture1D>())
                        {
                            if (d != null)
                            {
                                reportInfo.Texture1dCount++;
                                reportInfo.Texture1dMemory += resource.EstimateResourceSize();
                            }
                        }
                        using (var d = resource.QueryInterfaceOrNull<Texture2D>())
                        {
                            if (d != null)
                            {
                                reportInfo.Texture2dCount++;
                                reportInfo.Texture2dMemory += resource.EstimateResourceSize();
                            }
                        }
                        using (var d = resource.QueryInterfaceOrNull<Texture3D>())
                        {
                            if (d != null)
                            {
                                reportInfo.Texture3dCount++;
                                reportInfo.Texture3dMemory += resource.EstimateResourceSize();
                            }
                        }

                        // Recording the pointer here keeps a later view of the same resource from
                        // counting it again.
                        processedResources.Add(resource.NativePointer);
                    }
                }

                // Saved so disabled calls can keep returning this report.
                lastReport = reportInfo.ToString();
            }

            return lastReport;
        }
    }
}
