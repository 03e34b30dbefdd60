/*
 * Encoders that defer commands instead of running them on push. The two list-based encoders append
 * each command and on Flush run the list in push order, then empty it; the reporting one also
 * numbers commands and calls every observer's Begin and End around each task. The threaded encoder
 * hands commands to a worker thread started in its constructor, which runs them with observer
 * reports as they arrive. In all three, group and split calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public sealed class QueuedGraphicsCommandEncoder : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        Direct3D11GraphicsContext graphicsContext;
        List<GraphicsCommand> commands = new List<GraphicsCommand>();

        public QueuedGraphicsCommandEncoder(Direct3D11GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
            
        }

        public void PopGroup()
        {
            
        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {

        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {

        }

        public void Flush()
        {
            for (int i = 0; i < commands.Count; i++)
            {
                // Commands run on the thread that calls Flush. If a task throws, Clear is not
                // reached, so every command, including those already run, stays queued and runs
                // again on the next Flush.
                commands[i].Task(graphicsContext);
            }

            commands.Clear();
        }
        
        public void PushCommand(ref GraphicsCommand command)
        {
            // GraphicsCommand is a struct, so the list stores a copy and later changes the caller
            // makes through the ref do not affect what is queued.
            commands.Add(command);
        }
    }

    [ComVisible(false)]
    public sealed class QueuedGraphicsCommandEncoderWithReport : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        Direct3D11GraphicsContext graphicsContext;
        List<IGraphicsCommandObserver> observers;
        long currentCommandIndex;

        List<GraphicsCommand> commands = new List<GraphicsCommand>();

        public QueuedGraphicsCommandEncoderWithReport(Direct3D11GraphicsContext graphicsContext, List<IGraphicsCommandObserver> observers)
        {
            this.graphicsContext = graphicsContext;
            this.observers = observers;
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {

        }

        public void PopGroup()
        {

        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {

        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {

        }

        public void Flush()
        {
            // Loop over the render commands calling the appropriate Pre
            // and Post reporting events
            for (int i = 0; i < commands.Count; i++)
            {
                GraphicsCommand command = commands[i];
                // Indices are assigned when commands run, not when pushed, and continue across
                // flushes: two commands in an earlier flush and three now get 0 and 1, then 2, 3
                // and 4.
                long commandIndex = currentCommandIndex++;

                for (int j = 0; j < observers.Count; j++)
                    observers[j].Begin(graphicsContext, commandIndex, ref command);

                command.Task(graphicsContext);

                for (int j = 0; j < observers.Count; j++)
                    observers[j].End(graphicsContext, commandIndex, ref command);
            }

            commands.Clear();
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            commands.Add(command);
        }
    }

    [ComVisible(false)]
    public sealed class ThreadCollectionCommandEncoderWithReport : IGraphicsCommandEncoder, IGraphicsCommandProcessor, IDisposable
    {
        /// <summary>
        /// Producer-consumer queue: callers add from any thread and only the worker thread takes.
        /// </summary>
        BlockingCollection<GraphicsCommand> commands = new BlockingCollection<GraphicsCommand>();
        Direct3D11GraphicsContext graphicsContext;
        List<IGraphicsCommandObserver> observers;
        long currentCommandIndex;
        Thread thr;
        bool isRunning;

        public ThreadCollectionCommandEncoderWithReport(Direct3D11GraphicsContext graphicsContext, List<IGraphicsCommandObserver> observers)
        {
            this.graphicsContext = graphicsContext;
            this.observers = observers;

            thr = new Thread(new ThreadStart(Run));
            isRunning = true;
            thr.Start();
        }

        void Run()
        {
            // TryTake without a timeout returns at once, so this loop keeps polling while the
            // collection is empty rather than blocking.
            while (isRunning)
            {
                GraphicsCommand command;
                if (commands.TryTake(out command))
                {
                    ApplyCommand(ref command);
                }
            }
        }

        void ApplyCommand(ref GraphicsCommand command)
        {
            // The counter is only touched on the worker thread, and observers are called from that
            // thread too.
            long commandIndex = currentCommandIndex++;

            for (int i = 0; i < observers.Count; i++)
                observers[i].Begin(graphicsContext, commandIndex, ref command);

            command.Task(graphicsContext);

            for (int i = 0; i < observers.Count; i++)
                observers[i].End(graphicsContext, commandIndex, ref command);
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {

        }

        public void PopGroup()
        {

        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {

        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {

        }

        public void Flush()
        {
            // Spins until the worker has taken every command; Count drops to zero once the last
            // command is taken, which can be before that command's task has finished.
            while (commands.Count > 0)
            {

            }
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            commands.Add(command);
        }


        public void Dispose()
        {
            // The worker stops after its current iteration; commands still in the collection are
            // not run, and the thread is not waited for.
            isRunning = false;
        }
    }
}
