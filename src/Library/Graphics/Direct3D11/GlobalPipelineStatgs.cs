/*
 * Collects Direct3D 11 pipeline statistics once per frame through a single query driven by the
 * context's frame events. The query begins on OnBeginFrame and ends on OnEndEvaluate, and on
 * OnEndFrame its result is polled and cached. Get only reads that cache, so it returns the most
 * recent frame whose data was available, or all zeros before the first successful read. Dispose
 * unhooks the three handlers before releasing the query.
 */
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class GlobalPipelineStatgs : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private IFlareContext flareContext;

        private SeldaVik.Graphics.Direct3D11.Queries.PipelineStatisticsQuery query;
        /// <summary>
        /// Struct holding the last successful read; it stays at its zero default until data first
        /// arrives and is left untouched when a read fails.
        /// </summary>
        private QueryDataPipelineStatistics queryResult;

        public GlobalPipelineStatgs(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (flareContext == null) { throw new ArgumentNullException("flareContext"); }
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.flareContext = flareContext;
            this.graphicsDevice = graphicsDevice;

            // A single query is created here and reused every frame instead of allocating one per
            // frame.
            this.query = this.graphicsDevice.Queries.CreatePipelineStats();

            // The begin/end pairing relies on the context raising OnBeginFrame before
            // OnEndEvaluate, and both before OnEndFrame, within each frame.
            this.flareContext.OnBeginFrame += this.Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate += this.Context_OnEndEvaluate;
            this.flareContext.OnEndFrame += this.Context_OnEndFrame;
        }

        [Metadata("flt.library.graphics.direct3d11.dbg.pipelinestats", "PipelineStatistics", "Direct3D11", SubCategory = "Global", Author = "jdoe", Help = "")]
        [Operator(false)]
        public void Get(
            out int InputPrimitiveCount,
            out int InputVerticesCount,
            out int VertexInvocationCount,
            out int HullInvocationCount,
            out int DomainInvocationCount,
            out int GeometryInvocationCount,
            out int PixelInvocationCount,
            out int ComputeInvocationCount,
            out int RasterizedPrimitives,
            out int RenderedPrimitives)
        {
            // The query counters are 64-bit, so these int casts keep only the low 32 bits, and
            // counts above int.MaxValue wrap.
            InputPrimitiveCount = (int)queryResult.IAPrimitiveCount;
            InputVerticesCount = (int)queryResult.IAVerticeCount;
            VertexInvocationCount = (int)queryResult.VSInvocationCount;
            HullInvocationCount = (int)queryResult.HSInvocationCount;
            DomainInvocationCount = (int)queryResult.DSInvocationCount;
            GeometryInvocationCount = (int)queryResult.GSInvocationCount;
            PixelInvocationCount = (int)queryResult.PSInvocationCount;
            ComputeInvocationCount = (int)queryResult.CSInvocationCount;
            // CInvocationCount is the number of primitives sent to the rasterizer and
            // CPrimitiveCount is the number the rasterizer output, exposed here as
            // RasterizedPrimitives and RenderedPrimitives.
            RasterizedPrimitives = (int)queryResult.CInvocationCount;
            RenderedPrimitives = (int)queryResult.CPrimitiveCount;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.graphicsDevice.GraphicsContext.Queries.BeginPipelineStats(query);
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            this.graphicsDevice.GraphicsContext.Queries.EndPipelineStats(query);
        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            QueryDataPipelineStatistics data;
            // GPU data may not be ready at the end of the frame; in that case the previous frame's
            // numbers stay in place rather than being overwritten.
            if (this.graphicsDevice.GraphicsContext.Queries.TryGetPipelineStats(this.query, out data))
            {
                queryResult = data;
            }
        }

        public void Dispose()
        {
            // Handlers are detached before the query is disposed, so no frame event can reach a
            // released query.
            this.flareContext.OnBeginFrame -= this.Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate -= this.Context_OnEndEvaluate;
            this.flareContext.OnEndFrame -= this.Context_OnEndFrame;
            this.query.Dispose();
        }
    }
}
