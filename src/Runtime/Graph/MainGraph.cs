using SeldaVik.Core.Model.Graph;
using System;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// The application's graph: its root patch, evaluated once a frame and cleared on dispose.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MainGraph : IDisposable
    {
        private readonly Action evaluateAction;
        private readonly Action clearAction;

        public AbstractPatch RootPatch { get; private set; }

        public MainGraph(AbstractPatch rootPatch, Action evaluateAction, Action clearAction)
        {
            RootPatch = rootPatch;
            this.evaluateAction = evaluateAction;
            this.clearAction = clearAction;
        }

        public void Evaluate()
        {
            evaluateAction();
        }

        public void Dispose()
        {
            clearAction();
        }
    }
}
