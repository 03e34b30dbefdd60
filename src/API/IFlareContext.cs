/*
 * Declares the context a node sees: an AppMode value, a settable and a read-only TimeSpan clock, a
 * logger, four parameterless events, and a method that accepts Action callbacks.
 */
using SeldaVik.Runtime;
using System;

namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IFlareContext
    {
        AppMode AppMode { get; }

        TimeSpan Time { get; set; }
        TimeSpan Elapsed { get; }

        Core.ILogger LogConsole { get; }

        event EventHandler OnBeginFrame;
        event EventHandler OnEndEvaluate;
        event EventHandler OnTimeSet;
        event EventHandler OnEndFrame;

        TimeSpan EvaluationTime { get; }

        bool IsTimeExternallyControlled { get; set; }

        void RegisterEndFrameAction(Action action);   
    }
}
