/*
 * Runs one frame of the application in three calls that FlareApplication makes in order: Begin
 * opens the frame on the shared context and stamps it with the time since this loop was created,
 * Evaluate runs the main graph, and End closes the frame.
 */
using SeldaVik.Core.Application;
using SeldaVik.Runtime.Graph;
using System;
using System.Diagnostics;

namespace SeldaVik.Player.Composition
{




    public class ApplicationMainLoop
    {
        private readonly FlareApplicationContext applicationContext;
        private readonly MainGraph mainGraph;


        Stopwatch sw = Stopwatch.StartNew();

        public ApplicationMainLoop(
            FlareApplicationContext applicationContext,
            MainGraph mainGraph)
        {
            this.applicationContext = applicationContext;
            this.mainGraph = mainGraph;
        }

        public void Begin()
        {
            applicationContext.BeginFrame();
            applicationContext.Time =sw.Elapsed;
            applicationContext.TimeSet();
        }

        public void Evaluate()
        {
            // An exception thrown while evaluating the graph is caught and dropped, so End still
            // runs and the render loop goes on to the next frame.
            try
            {
                mainGraph.Evaluate();
            }
            catch (Exception)
            {
            }
        }

        public void End()
        {
            applicationContext.EndFrame();
        }
    }
}
