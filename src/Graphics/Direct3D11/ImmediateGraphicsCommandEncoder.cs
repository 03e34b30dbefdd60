/*
 * Encoders that execute each pushed command at once on the caller's thread against one
 * Direct3D11GraphicsContext. The plain encoder only runs the task; its group, split and flush
 * calls do nothing. The reporting encoder numbers each command, brackets its task with Begin and
 * End calls on every observer, forwards groups to observers, and pairs split begin and end calls
 * by command Id.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using System.Collections.Concurrent;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public sealed class ImmediateGraphicsCommandEncoder : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        Direct3D11GraphicsContext graphicsContext;

        public ImmediateGraphicsCommandEncoder(Direct3D11GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        public void Flush()
        {
            
        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
            
        }

        public void PopGroup()
        {
            
        }

        public void BeginSplitCommand(ref GraphicsCommandGroup commandGroup)
        {

        }

        public void EndSplitCommand(ref GraphicsCommandGroup commandGroup)
        {
            
        }

        public void BeginSplitCommand(ref GraphicsCommand command)
        {
            
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
            
        }

        /// <summary>
        /// Runs synchronously, so a value set by the task is visible as soon as PushCommand
        /// returns.
        /// </summary>
        public void PushCommand(ref GraphicsCommand command)
        {
            command.Task(graphicsContext);            
        }
    }

    [ComVisible(false)]
    public sealed class ImmediateGraphicsCommandEncoderWithReport : IGraphicsCommandEncoder, IGraphicsCommandProcessor
    {
        Direct3D11GraphicsContext graphicsContext;
        List<IGraphicsCommandObserver> observers;
        /// <summary>
        /// Shared by split and ordinary commands, so the indices observers see rise by one per
        /// pushed command or split begin, in call order.
        /// </summary>
        long currentCommandIndex;
        /// <summary>
        /// Maps the Id of each split command that has begun but not ended to the index it was
        /// given.
        /// </summary>
        Dictionary<Guid, long> splitCommandsInFlight = new Dictionary<Guid, long>();

        public ImmediateGraphicsCommandEncoderWithReport(Direct3D11GraphicsContext graphicsContext, List<IGraphicsCommandObserver> observers)
        {
            this.graphicsContext = graphicsContext;
            this.observers = observers;
        }

        public void Flush()
        {

        }

        public void PushGroup(ref GraphicsCommandGroup commandGroup)
        {
            for (int i = 0; i < observers.Count; i++)
                observers[i].BeginGroup(ref commandGroup);
        }

        public void PopGroup()
        {
            for (int i = 0; i < observers.Count; i++)
                observers[i].EndGroup();
        }

        /// <summary>
        /// Splits run no task; they only report Begin now and End later under the same index.
        /// Dictionary.Add throws if a split with the same Id is already open, for example two
        /// splits both built with Guid.Empty.
        /// </summary>
        public void BeginSplitCommand(ref GraphicsCommand command)
        {
            long commandIndex = currentCommandIndex++;

            for (int i = 0; i < observers.Count; i++)
                observers[i].Begin(graphicsContext, commandIndex, ref command);

            splitCommandsInFlight.Add(command.Id, commandIndex);
        }

        public void EndSplitCommand(ref GraphicsCommand command)
        {
            // An End with no matching open split, or repeated for one already ended, is ignored.
            if (splitCommandsInFlight.ContainsKey(command.Id))
            {
                long commandIndex = splitCommandsInFlight[command.Id];

                for (int i = 0; i < observers.Count; i++)
                    observers[i].End(graphicsContext, commandIndex, ref command);

                splitCommandsInFlight.Remove(command.Id);
            }
        }

        public void PushCommand(ref GraphicsCommand command)
        {
            long commandIndex = currentCommandIndex++;

            for (int i = 0; i < observers.Count; i++)
                observers[i].Begin(graphicsContext, commandIndex, ref command);

            // A task that throws skips the End notifications for this command.
            command.Task(graphicsContext);

            for (int i = 0; i < observers.Count; i++)
                observers[i].End(graphicsContext, commandIndex, ref command);
        }
    }
}
