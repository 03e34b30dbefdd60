/*
 * Reports how many pixels passed depth testing during a frame, using one occlusion query. The
 * query begins when the frame starts and ends after evaluation. At frame end the result is read if
 * it is ready and kept in queryResult, which Get returns. The constructor hooks the event handlers
 * to the context and Dispose removes them.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Queries;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)]
    [ServiceImporter]
    public class GlobalOcclusionStats : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IFlareContext flareContext;
        /// <summary>
        /// Created once and reused every frame.
        /// </summary>
        OcclusionQuery query;
        /// <summary>
        /// Holds the last result that was ready. It keeps its old value on frames where the query
        /// is not done, and stays 0 until the first successful read.
        /// </summary>
        long queryResult;

        public GlobalOcclusionStats(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (flareContext == null)
            {
                throw new ArgumentNullException("flareContext");
            }

            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.flareContext = flareContext;
            this.graphicsDevice = graphicsDevice;
            this.query = this.graphicsDevice.Queries.CreateOcclusion();
            this.flareContext.OnBeginFrame += Context_OnBeginFrame; ;
            this.flareContext.OnEndEvaluate += Context_OnEndEvaluate;
            this.flareContext.OnEndFrame += Context_OnEndFrame;
        }

        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.dbg.occlusion", "Occlusion", "Direct3D11", SubCategory="Global", Author = "daldetro", Help = "")]
        public void Get(out int PixelsWritten)
        {
            // Narrows the 64-bit count to an int for the output.
            PixelsWritten = (int)queryResult;
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.BeginOcclusion(query);            
        }

        void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.EndOcclusion(query);
        }

        void Context_OnEndFrame(object sender, EventArgs e)
        {
            long Occlusion;
            // When TryGetOcclusion returns false, the value from an earlier frame stays in place.
            if (graphicsDevice.GraphicsContext.Queries.TryGetOcclusion(query, out Occlusion))
            {
                queryResult = Occlusion;
            }
        }

        /// <summary>
        /// Unsubscribing first stops the handlers from using the query once it is disposed.
        /// </summary>
        public void Dispose()
        {
            flareContext.OnBeginFrame -= Context_OnBeginFrame;
            flareContext.OnEndEvaluate -= Context_OnEndEvaluate;
            flareContext.OnEndFrame -= Context_OnEndFrame;
            query.Dispose();
        }
    }
}
